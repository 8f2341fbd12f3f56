using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataClients
{
    /// <summary>
    /// TCP client for the STP data server. Each SocketWork call opens and closes its own
    /// connection.
    /// </summary>
    public class NetClient
    {
        private IPEndPoint IpPoint;
        /// <summary>
        /// The STP_SERVER environment variable overrides the built-in address.
        /// </summary>
        private string ServerStr = Environment.GetEnvironmentVariable("STP_SERVER") ?? "10.10.45.151";
        private int Port = 1070;

        public enum Cmd : uint
        {
            check_command = 0xFFFFFFFF,

            version = 0,

            pasp_download = 4,

            download_nh = 21,
            dir_browse = 23,

            user_flags = 26
        }

        /// <summary>
        /// IPAddress.Parse accepts only an IP literal. A host name throws FormatException.
        /// </summary>
        public NetClient()
        {
            IpPoint = new IPEndPoint(IPAddress.Parse(ServerStr), Port);
        }
        public NetClient(string ipAddr, int port = 1070)
        {
            ServerStr = ipAddr;
            Port = port;
            IpPoint = new IPEndPoint(IPAddress.Parse(ServerStr), Port);
        }


        /// <summary>
        /// Функция формирует стандартную команду для Сервера данных СТП для отправки по сети
        /// В конце команды ставится 0.
        /// </summary>
        /// <param name="cmd">- код запроса</param>
        /// <param name="val">- значение для обработки запроса</param>
        /// <returns>Массив байт с командой для Сервера СТП</returns>
        public byte[] CreateCommand(Cmd cmd, string val = null)
        {
            List<byte> bytes = new List<byte>();

            // BitConverter uses host byte order, so on little-endian hosts code 23 is sent as 17
            // 00 00 00.
            bytes.AddRange(BitConverter.GetBytes((uint)cmd));

            if (cmd == Cmd.dir_browse)
                bytes.Add(0); //сервер проверяет поле при dir_browse == 0 (фильтр)
            //здесь ставим 0 (что бы сервер не кидал ошибку в журнал) т.к. по протоколу фильтр не используется

            if (cmd == Cmd.dir_browse && String.IsNullOrEmpty(val)) // эти байты отправляются на сервер, если команда dir_browse без значения
                bytes.AddRange(new byte[5]);

            // Layout with a value: 4-byte code, [filter byte for dir_browse], 4-byte length, ASCII
            // text, trailing 0. Example: download_nh with "20210305.071" is 4+4+12+1 = 21 bytes.
            // Characters outside ASCII are sent as '?'.
            if (!String.IsNullOrEmpty(val))
            {
                bytes.AddRange(BitConverter.GetBytes((uint)val.Length));
                bytes.AddRange(Encoding.ASCII.GetBytes(val));
                bytes.Add(0);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Отправляет запрос к серверу данных STP и получает ответ, возврат значения в виде byte[][]
        /// при передаче паспорта и файлов в архивах формат данных - {0(20) . Имя файла . {1(2/16) . {кол-во байт . {байты.. 0
        /// При запросе существования сервера поле кол-во байт не существует
        /// </summary>
        /// <param name="code">код запроса на сервер</param>
        /// <param name="val">значение запроса</param>
        /// <returns></returns>
        public byte[][] SocketWork(Cmd code, string val = "")
        {
            // A receive or send stalled for 5 s throws SocketException, which is logged and
            // rethrown below.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveTimeout = 5000,
                SendTimeout = 5000
            };

            List<byte[]> bytes = new List<byte[]>();

            bool IsCommand = true; //проверка комманд проверки существования сервера
            bool IsSizeCommand = true; //проверка фалйлов новые(true) или старые(false)
            uint SizeFile = 0;
            // version sends no marker byte, so answer starts at 1 and its block is read at once.
            // For the size commands, each block must be preceded by a marker from the server.
            switch (code)
            {
                case Cmd.version:
                    IsCommand = false;
                    break;
                case Cmd.pasp_download:
                    IsSizeCommand = false;
                    // 1528 = the 16-byte head plus the 1512-byte body read in case 1.
                    SizeFile = 1528; // размер xml пасспорта
                    break;
                case Cmd.dir_browse:
                case Cmd.download_nh:
                case Cmd.user_flags:
                    IsSizeCommand = true;
                    SizeFile = 0;
                    break;
                case Cmd.check_command:
                    IsSizeCommand = false;
                    SizeFile = 4;
                    break;
            }

            try
            {
                socket.Connect(IpPoint);

                Thread.Sleep(5);
                socket.Send(CreateCommand(code, val));

                uint? SummaryLength = null;

                byte answer = 1;
                // Markers: 1 = data block, 2 = announced block count (summed), 3 = wait, 0 and 255
                // = end.
                if (IsCommand) answer = SocketReadByte(ref socket);
                while (answer != 255)
                {
                    switch (answer)
                    {
                        case 1:
                            List<byte> fileBytes = new List<byte>();
                            if (code == Cmd.pasp_download)
                            {
                                fileBytes.AddRange(SocketReadBytes(ref socket, 16));

                                // The 16th byte says whether the 1512-byte body follows. Otherwise
                                // the block is just those 16 bytes.
                                if (fileBytes.Last() == 1)//+1512
                                    fileBytes.AddRange(SocketReadBytes(ref socket, 1512));

                                answer = 255;

                                bytes.Add(fileBytes.ToArray());
                            }
                            else
                            {
                                // A fixed size (4 for check_command) means no length prefix is
                                // read.
                                uint length = SizeFile > 0 ? SizeFile : BitConverter.ToUInt32(SocketReadBytes(ref socket, 4), 0);

                                fileBytes.AddRange(SocketReadBytes(ref socket, length));

                                answer = 255;

                                bytes.Add(fileBytes.ToArray());
                            }
                            break;
                        case 2:
                            uint summaryLength = BitConverter.ToUInt32(SocketReadBytes(ref socket, 4), 0);

                            SummaryLength = (SummaryLength ?? 0) + summaryLength;
                            break;
                        case 3:
                            Thread.Sleep(1000);
                            if (IsCommand) answer = SocketReadByte(ref socket);
                            continue;
                        case 0:
                            // End marker 0 is accepted only for the size commands. It returns the
                            // blocks at once when none arrived or the command is version.
                            if (!IsSizeCommand) throw new Exception("Can't catch all packeges.");

                            if ((0 == bytes.Count) || code == 0)
                                return bytes.ToArray();

                            answer = 255;
                            break;
                        case 255:
                            // Reached only by a 255 read from the server. A locally set 255 either
                            // ends the loop or is overwritten below. The sum of the marker-2
                            // counts must equal the number of blocks received.
                            if (!IsSizeCommand || !SummaryLength.HasValue || SummaryLength != bytes.Count) throw new Exception("Can't catch all packeges.");

                            return bytes.ToArray();
                        default: throw new Exception("Can't get mark for download.");
                    }

                    // For pasp_download and check_command the local 255 stays, so the loop ends
                    // after one block.
                    if (IsSizeCommand)
                        answer = SocketReadByte(ref socket);
                }

                return bytes.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                throw;
            }
            finally
            {
                //Disconnect - закрывает соединение, при последующих вызовах получаем сообщение о сбросе подключения удаленным сервером
                //Shutdown - помечает соединение как закрытое и при последующих вызовах получаем сообщение об отсутствии подключения
                if (socket.Connected)
                    socket.Disconnect(false);
                socket.Close();
            }
        }

        /// <summary>
        /// Чтение одного байта информации (исключение при ошибке)
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private byte SocketReadByte(ref Socket socket)
        {
            try
            {
                byte[] buffer = new byte[1];
                buffer[0] = 255;
                
                Thread.Sleep(5);//костыль - может навсегда повиснуть строчкой далее
                // Receive returning 0 means the peer closed the connection, which is treated as an
                // error.
                if (socket.Receive(buffer) != 1) 
                    throw new Exception("Error get Byte.");

                return buffer[0];
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                throw;
            }
        }

        /// <summary>
        /// Чтение сообщения подгоняющего размер буфера
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private byte[] SocketReadBytes(ref Socket socket, uint length)
        {
            try
            {
                List<byte> recData = new List<byte>();
                Int32 retryCount = 5;

                do
                {
                    // The buffer never exceeds the socket's receive buffer size and is at least 1
                    // byte. Example: a request for 1512 bytes with an 8192-byte receive buffer
                    // gives a 1512-byte buffer. A request for 0 bytes returns an empty array at
                    // once.
                    byte[] buffer = new byte[Math.Min(length, (uint)Math.Max(socket.ReceiveBufferSize, 1))];

                    Thread.Sleep(5);//костыль - может навсегда повиснуть строчкой далее
                    int tempLength = socket.Receive(buffer);
                    // Partial reads are appended and the remaining length reduced. Any progress
                    // resets the retry count. Six empty reads in a row end the loop with an
                    // exception.
                    if (tempLength != length) //если есть какое считанное значене то пишем байты а также уменьшаем счетчик размера
                    {
                        if (tempLength > 0)
                        {
                            byte[] tempBuffer = new byte[tempLength];
                            Array.Copy(buffer, tempBuffer, tempLength);

                            recData.AddRange(tempBuffer);
                            length -= (uint)tempLength;

                            retryCount = 5;
                        }
                        else
                        {
                            retryCount--;
                            Thread.Sleep(5);
                        }
                    }
                    else
                    {
                        recData.AddRange(buffer);

                        return recData.ToArray();
                    }
                }
                while (retryCount >= 0);

                throw new Exception("Error get Bytes.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                throw;
            }
        }
    }
}
