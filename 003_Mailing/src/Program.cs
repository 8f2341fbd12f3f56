/*
 * Builds two kinds of reports from data fetched through STPClient and emails them to every address
 * found in a list file. In SZO mode, Main calls CollectData once for each vdp from 1 to 50 over
 * one day. CollectData returns the stretches where a discrete signal was on inside selected
 * technological cycles. CreatePDF turns these into a PDF with one table per vdp and time totals.
 * In NTC1 mode, GenNTC1 walks passports day by day over a date range and appends matching records
 * to a text file, which Mailing then sends. Main rebuilds each output path with the same formats
 * the writers use, so a path format change must be made in both places.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Collections.Generic;
using DataClients;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using System.Text.RegularExpressions;

namespace Mailing
{
    /// <summary>
    /// One stretch of signal-on time clipped to a technological cycle. tc is the cycle object
    /// itself, and it is shared by every entry found for that cycle; PDFSZO relies on this to group
    /// rows.
    /// </summary>
    public class SZOWork
    {
        public TechCycle tc = new TechCycle();
        public DateTime tStart = DateTime.Now;
        public DateTime tEnd = DateTime.Now;
        /// <summary>
        /// Elapsed time of the stretch. GetSZOWorks only stores stretches of at least 15 minutes,
        /// so this is never below that for its results.
        /// </summary>
        public TimeSpan workTime { get { return this.tEnd - this.tStart; } }
    }

    public static class CollectData
    {
        /// <summary>
        /// Fetches cycles and analog/discrete samples for one vdp and window, filters and clips the
        /// cycles, then intersects each cycle with the on-periods of di[22]. Each intersection
        /// lasting 15 minutes or more becomes one SZOWork.
        /// </summary>
        public static List<SZOWork> GetSZOWorks(DateTime timeStart, DateTime timeEnd, ushort vdp)
        {
            List<SZOWork> result = new List<SZOWork>();
            STPClient client = new STPClient();

            // An index in cycles must also pass the an[13] check below, an index in pSzo is kept
            // without it, and any other index is dropped.
            int[] cycles = new[] { 12, 16, 6 };
            int[] pSzo = new[] { 0, 1, 7, 13 };

            var list = client.GetTechCycle(timeStart, timeEnd, vdp);
            var analogDiscret = client.GetAnalogDiscret(timeStart, timeEnd, vdp);

            foreach (var cycle in list)
            {
                if (!cycles.Contains((int)cycle.index) && !pSzo.Contains((int)cycle.index))
                    continue;
                // A cycle lying wholly before or after the window yields nothing.
                if (cycle.end < timeStart || cycle.start > timeEnd)
                    continue;

                // Clamping writes into the TechCycle objects returned by the client, so the cycle
                // start and end later printed in the PDF are the clipped ones.
                if (cycle.start < timeStart)
                    cycle.start = timeStart;
                if (cycle.end > timeEnd)
                    cycle.end = timeEnd;

                // For an index in cycles, at least one an[13] sample inside the clipped cycle must
                // have a value of 30 or more; otherwise the cycle produces no entries.
                if (cycles.Contains((int)cycle.index) && analogDiscret.an[13].Where(l => l.Item1 >= cycle.start && l.Item1 <= cycle.end && l.Item2 >= 30).ToArray().Length == 0)
                    continue;

                // di[22] is read as a step signal: sample i holds its value from its own time
                // until the next sample's time.
                for (int i = 0; i < analogDiscret.di[22].Length; i++)
                {
                    DateTime t1 = analogDiscret.di[22][i].Item1;
                    // The last sample has no successor, so it is extended to timeEnd when it lies
                    // before it; otherwise it is a zero-length interval at its own time.
                    DateTime t2 = (i == analogDiscret.di[22].Length - 1)
                        ? (analogDiscret.di[22][i].Item1 < timeEnd ? timeEnd : analogDiscret.di[22][i].Item1)
                        : analogDiscret.di[22][i + 1].Item1;
                    // A sample interval that straddles timeStart or timeEnd is clipped to the
                    // window.
                    if(t2 >= timeStart && t1 <= timeStart)
                        t1 = timeStart;
                    if (t1 <= timeEnd && t2 >= timeEnd)
                        t2 = timeEnd;
                    bool? szo = analogDiscret.di[22][i].Item2;

                    // Skips intervals that do not overlap the cycle and intervals whose value is
                    // null or false.
                    if (!(t1 <= cycle.end) || !(t2 >= cycle.start) || szo == null || szo == false)
                        continue;

                    // Takes the intersection of the interval and the cycle. Example: on from 10:00
                    // to 10:40, cycle from 10:20 to 12:00, giving 10:20 to 10:40, which is 20
                    // minutes and is kept.
                    DateTime szotStart = t1 > cycle.start ? t1 : cycle.start;
                    DateTime szotEnd = t2 > cycle.end ? cycle.end : t2;

                    // Intersections shorter than 15 minutes are dropped, so PDFSZO's 15-minute
                    // deduction never turns negative.
                    if ((szotEnd - szotStart).TotalMinutes < 15)
                        continue;

                    result.Add(new SZOWork() { tc = cycle, tStart = szotStart, tEnd = szotEnd });
                }
            }

            // Entries follow the client's cycle order and, within a cycle, sample order, so all
            // entries for one cycle are adjacent.
            return result;
        }
    }

    public static class CreatePDF
    {
        #region подготовка шрифтов

        /// <summary>
        /// Serves fonts to PdfSharpCore from bytes held in memory. Each font is keyed by the
        /// lower-case family name plus "|b" for bold and "|i" for italic. The one shared instance
        /// comes from Get.
        /// </summary>
        public class EZFontResolver : PdfSharpCore.Fonts.IFontResolver
        {
            private static EZFontResolver _singleton;
            readonly Dictionary<string, EZFontInfo> _fonts = new Dictionary<string, EZFontInfo>();

            private EZFontResolver()
            {

            }

            /// <summary>
            /// Creates the instance on first access and returns that same instance afterwards.
            /// </summary>
            public static EZFontResolver Get => _singleton ?? (_singleton = new EZFontResolver());

            /// <summary>
            /// Family used as a fallback by ResolveTypeface when a requested family is not
            /// registered.
            /// </summary>
            public string DefaultFontName => "TNR";

            /// <summary>
            /// Reads the whole font file into memory and registers it through the byte overload.
            /// </summary>
            public void AddFont(string familyName, XFontStyle style, string filename, bool simulateBold = false, bool simulateItalic = false)
            {
                using (FileStream fis = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long len = fis.Length;
                    // The size is checked because the buffer is an int-sized array.
                    if (len > Int32.MaxValue) throw new Exception("Font file is too big.");
                    int count = (int)len;
                    byte[] data = new byte[count];
                    // A single Read call must return the full length; a short read throws instead
                    // of registering a truncated font.
                    int read = fis.Read(data, 0, count);
                    if (count != read) throw new Exception("Reading font file failed.");
                    AddFont(familyName, style, data, simulateBold, simulateItalic);
                }
            }
            /// <summary>
            /// Registers the style as given, then adds simulated variants only for styles the data
            /// does not already carry. Example: Regular with both simulate flags set registers tnr,
            /// tnr|b, tnr|i and tnr|b|i.
            /// </summary>
            public void AddFont(string familyName, XFontStyle style, byte[] data, bool simulateBold = false, bool simulateItalic = false)
            {
                AddFontHelper(familyName, style, data, false, false);
                if (simulateBold && (style & XFontStyle.Bold) == 0) AddFontHelper(familyName, style | XFontStyle.Bold, data, true, false);
                if (simulateItalic && (style & XFontStyle.Italic) == 0) AddFontHelper(familyName, style | XFontStyle.Italic, data, false, true);
                if (simulateBold && (style & XFontStyle.Bold) == 0 && simulateItalic && (style & XFontStyle.Italic) == 0)
                    AddFontHelper(familyName, style | XFontStyle.Bold | XFontStyle.Italic, data, true, true);
            }
            /// <summary>
            /// Builds the key from the style flags, so Bold and BoldItalic registrations get
            /// distinct keys.
            /// </summary>
            void AddFontHelper(string familyName, XFontStyle style, byte[] data, bool simulateBold, bool simulateItalic)
            {
                var fi = new EZFontInfo
                {
                    FaceName = familyName.ToLower(),
                    Data = data,
                    SimulateBold = simulateBold,
                    SimulateItalic = simulateItalic
                };
                if ((style & XFontStyle.Bold) != 0) fi.FaceName += "|b";
                if ((style & XFontStyle.Italic) != 0) fi.FaceName += "|i";

                // Registering the same family and style twice throws rather than replacing the
                // earlier entry.
                if (GetFont(fi.FaceName) != null)
                {
                    throw new Exception("Font " + familyName + " with this style was already registered.");
                }
                _fonts.Add(fi.FaceName.ToLower(), fi);
            }

            /// <summary>
            /// Looks up the family with the requested style suffixes. On a miss, it retries once
            /// under DefaultFontName; the case-insensitive comparison stops the recursion.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                string key = (familyName + (isBold ? "|b" : "") + (isItalic ? "|i" : "")).ToLower();
                EZFontInfo result;
                if (_fonts.TryGetValue(key, out result))
                {
                    return new FontResolverInfo(result.FaceName, result.SimulateBold, result.SimulateItalic);
                }
                // A font file may name another family than the one registered: take its style
                // under the default family.
                if (!familyName.Equals(DefaultFontName, StringComparison.OrdinalIgnoreCase))
                    return ResolveTypeface(DefaultFontName, isBold, isItalic);
                // Reached only when even the default family lacks the requested style.
                return null;
            }
            /// <summary>
            /// Exact key lookup: PdfSharpCore passes back the face name that ResolveTypeface
            /// returned, which is already the lower-case key.
            /// </summary>
            public byte[] GetFont(string faceName)
            {
                EZFontInfo result;
                if (_fonts.TryGetValue(faceName, out result))
                {
                    return result.Data;
                }
                return null;
            }

            struct EZFontInfo
            {
                internal string FaceName;
                internal byte[] Data;
                internal bool SimulateBold;
                internal bool SimulateItalic;
            }
        }
        #endregion

        /// <summary>
        /// Renders one table per vdp from data, where list index i is labelled as number i+1, and
        /// saves the document through Print under the SZO folder.
        /// </summary>
        public static void PDFSZO(List<List<SZOWork>> data, DateTime date)
        {
            #region подготовка шаблона

            Document document = new Document();
            var res = EZFontResolver.Get;
            // The resolver must be installed and filled before rendering, because every paragraph
            // and table below names the "TNR" family.
            GlobalFontSettings.FontResolver = res;
            // The four files are read from the current directory and cover all four style keys, so
            // no simulated style is needed.
            res.AddFont("TNR", XFontStyle.Regular, "./times.ttf");
            res.AddFont("TNR", XFontStyle.Bold, "./timesbd.ttf");
            res.AddFont("TNR", XFontStyle.BoldItalic, "./timesbi.ttf");
            res.AddFont("TNR", XFontStyle.Italic, "./timesi.ttf");
            Section section = document.AddSection();
            section.PageSetup.PageFormat = PageFormat.A4;
            section.PageSetup.Orientation = Orientation.Portrait;
            section.PageSetup.BottomMargin = new Unit(20, UnitType.Millimeter);
            section.PageSetup.TopMargin = new Unit(20, UnitType.Millimeter);
            section.PageSetup.LeftMargin = new Unit(30, UnitType.Millimeter);
            section.PageSetup.RightMargin = new Unit(15, UnitType.Millimeter);

            var p = section.AddParagraph();
            p.Format.Alignment = ParagraphAlignment.Center;
            p.Format.Font.Size = 14;
            p.Format.Font.Name = "TNR";
            p.Format.SpaceAfter = new Unit(10, UnitType.Millimeter);
            p.AddText("Контроль работы водокольцевых насосов SZO\n");
            p.AddText($"за {date.ToString("dd.MM.yyyy")}\n");
            #endregion

            TimeSpan totalTimeForOneDay = new TimeSpan();//Переменная для подсчета времени работы всех SZO

            for (int i = 0; i < data.Count; i++)
            {
                // These indexes get no section even when they hold entries.
                switch (i)
                {
                    case 30:
                    case 41:
                    case 9: // 10
                    case 18: // 19
                    case 21: // 22
                    case 24: // 25
                    case 46: // 47
                        continue;

                    default:
                        break;
                }

                // A vdp with no entries gets neither a heading nor a table.
                if (data[i].Count == 0)
                    continue;
                p = document.LastSection.AddParagraph();
                p.Format.Alignment = ParagraphAlignment.Left;
                p.Format.Font.Size = 12;
                p.Format.Font.Name = "TNR";
                p.Format.SpaceAfter = new Unit(2, UnitType.Millimeter);
                p.AddText($"Работа SZO печи №{(i + 1).ToString("D2")}\n");
                #region подготовка шаблона
                var table = document.LastSection.AddTable();
                table.Format.Alignment = ParagraphAlignment.Center;
                table.Format.Font.Size = 12;
                table.Format.Font.Name = "TNR";

                table.Style = "Table";
                table.Borders.Color = Colors.Black;
                table.Borders.Width = 0.25;
                table.Borders.Left.Width = 0.5;
                table.Borders.Right.Width = 0.5;
                table.Rows.LeftIndent = 0;

                foreach (var width in new double[] { 5, 4, 5, 3 })
                    table.AddColumn(new Unit(width, UnitType.Centimeter));
                // The header spans two rows. Columns 1 and 3 are merged across both rows, while
                // columns 0 and 2 show the start label above the end label.
                var row = table.AddRow();
                row.HeadingFormat = true;
                row.VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row.Format.Font.Bold = true;
                row.Cells[0].AddParagraph("Начало тех. цикла");
                row.Cells[1].AddParagraph("Название тех. цикла");
                row.Cells[1].MergeDown = 1;
                row.Cells[2].AddParagraph("Начало работы SZO");
                row.Cells[3].AddParagraph("Время работы SZO");
                row.Cells[3].MergeDown = 1;
                row = table.AddRow();
                row.HeadingFormat = true;
                row.VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                row.Format.Font.Bold = true;
                row.Cells[0].AddParagraph("Конец тех. цикла");
                row.Cells[2].AddParagraph("Конец работы SZO");
                #endregion

                TimeSpan dayTime = new TimeSpan();//Переменная для подсчета времени работы SZO в день на одной печи
                // j is advanced only by the inner loop, which consumes one whole group of entries
                // per pass.
                for (int j = 0; j < data[i].Count;)
                {
                    var tc = data[i][j].tc;
                    List<SZOWork> szo = new List<SZOWork>();
                    TimeSpan spentTime;
                    // Collects consecutive entries that share the same cycle object; the first
                    // entry with a different tc ends the group.
                    for (; j < data[i].Count; j++)
                    {
                        if (data[i][j].tc != tc)
                            break;
                        spentTime = data[i][j].workTime;
                        // Each entry adds its work time minus 15 minutes. Example: a 40-minute
                        // stretch adds 25 minutes to the vdp total.
                        dayTime = dayTime.Add(spentTime.Subtract(new TimeSpan(0, 15, 0)));
                        szo.Add(data[i][j]);
                    }
                    // Each entry takes two rows, start time above end time, so a group fills
                    // 2×count rows.
                    for (int k = 0; k < szo.Count; k++)
                    {
                        row = table.AddRow();
                        row.VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                        if (k == 0)
                        {
                            row.Cells[0].AddParagraph(tc.start.ToString("yyyy.MM.dd HH:mm:ss"));
                            if (szo.Count > 1)
                                row.Cells[0].MergeDown = szo.Count - 1;
                            row.Cells[1].AddParagraph(Names.techCycle[(int)tc.index]);
                            // The cycle name spans all 2×count rows of the group.
                            row.Cells[1].MergeDown = szo.Count * 2 - 1;

                        }
                        row.Cells[2].AddParagraph(szo[k].tStart.ToString("HH\\:mm\\:ss"));
                        // Shows the same 15-minute deduction used for dayTime, so this column adds
                        // up to the vdp total printed below the table.
                        row.Cells[3].AddParagraph((szo[k].workTime.Subtract(new TimeSpan(0, 15, 0))).ToString("hh\\:mm\\:ss"));
                        row.Cells[3].MergeDown = 1;
                        // The cycle end always lands on row index count within the group. For
                        // count 2, that is the first row of k=1 (row 2), spanning rows 2–3. For
                        // count 3, it is the second row of k=1 (row 3), spanning rows 3–5. For
                        // count 1, the odd branch puts it in row 1.
                        if (szo.Count / 2 == k && szo.Count % 2 == 0)
                        {
                            row.Cells[0].AddParagraph(tc.end.ToString("yyyy.MM.dd HH:mm:ss"));
                            if (szo.Count > 1)
                                row.Cells[0].MergeDown = szo.Count - 1;
                        }
                        row = table.AddRow();
                        row.VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment.Center;
                        if (szo.Count / 2 == k && szo.Count % 2 == 1)
                        {
                            row.Cells[0].AddParagraph(tc.end.ToString("yyyy.MM.dd HH:mm:ss"));
                            if (szo.Count > 1)
                                row.Cells[0].MergeDown = szo.Count - 1;
                        }
                        row.Cells[2].AddParagraph(szo[k].tEnd.ToString("HH\\:mm\\:ss"));
                    }
                }
                p = document.LastSection.AddParagraph();
                p.Format.Alignment = ParagraphAlignment.Right;
                p.Format.Font.Size = 12;
                p.Format.Font.Name = "TNR";
                p.Format.SpaceAfter = new Unit(10, UnitType.Millimeter);
                // The "hh" format leaves out whole days.
                p.AddText($"Общее время работы SZO печи №{(i + 1).ToString("D2")}: {dayTime.ToString("hh\\:mm\\:ss")}");
                totalTimeForOneDay = totalTimeForOneDay.Add(dayTime);
            }
            //Запись в файл в формате pdf суммы времени работы всех SZО за день
            p = document.LastSection.AddParagraph();
            p.Format.Alignment = ParagraphAlignment.Left;
            p.Format.Font.Size = 12;
            p.Format.Font.Name = "TNR";
            p.Format.SpaceAfter = new Unit(10, UnitType.Millimeter);
            // The "%d." part keeps days, because the sum over all vdp values can exceed 24 hours;
            // 30 hours prints as 1.06:00:00.
            p.AddText($"Общее время работы SZO: {totalTimeForOneDay.ToString("%d\\.hh\\:mm\\:ss")}");
            Print(date, document, "SZO");
        }

        /// <summary>
        /// Writes the document as &lt;current directory&gt;/&lt;type&gt;/yyyy-MM-dd.pdf. It creates
        /// the folder if needed and deletes an existing file of that name first.
        /// </summary>
        public static void Print(DateTime time, Document doc, string type)
        {
            Directory.CreateDirectory(Directory.GetCurrentDirectory() + $"/{type}");
            string path = Directory.GetCurrentDirectory() + $"/{type}/" +
                $"{time.ToString("yyyy-MM-dd")}"+".pdf";
            if (File.Exists(path))
                File.Delete(path);
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true) { Document = doc };
            pdfRenderer.RenderDocument();
            pdfRenderer.PdfDocument.Save(path);
        }
    }

    public static class GenNTC1
    {
        /// <summary>
        /// Scans passports day by day, keeps those whose id 0 records match a pattern, then appends
        /// each kept passport's id 72 protect records to one text file named after the date range.
        /// </summary>
        public static void GetNTC1(DateTime timeStart, DateTime timeEnd)
        {
            STPClient client = new STPClient();
            List<(string brand, string ID)> lst = new List<(string brand, string ID)>();
            List<Pasport> lstPasport = new List<Pasport>();
            // Days run from timeStart inclusive to timeEnd exclusive, so a 2020.07.07–2020.07.14
            // range covers seven days.
            for (DateTime dt = timeStart; dt < timeEnd; dt = dt.AddDays(1.0))
            {
                Console.WriteLine(dt.ToString("yyyy.MM.dd"));
                foreach ((string brand, string ID) in client.GetListPasport(dt))
                {
                    Console.WriteLine($"{brand} | {ID}");
                    Pasport pasport = client.GetPasport(ID);
                    // Chemical data is fetched for the passport's own time window and vdp.
                    List<IshData> chem = client.GetIshData(pasport.time_start, pasport.time_end, pasport.numVDP);
                    bool chemBool = false;
                    foreach (IshData p in chem)
                        if (p.id == 0)
                        {
                            Regex regex = new Regex(@"(\w*)-(\w{3})-32-031(\w*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                            // A passport qualifies when any id 0 value matches the pattern.
                            chemBool = chemBool || regex.IsMatch(p.value);
                        }
                    if (chemBool)
                    {
                        lst.Add((brand, ID));
                        lstPasport.Add(pasport);
                    }
                }
            }
            Console.WriteLine("Write To File.");
            Directory.CreateDirectory(Directory.GetCurrentDirectory() + "/NTC1");
            // lst and lstPasport are filled together, so index i refers to the same passport in
            // both.
            for (int i = 0; i < lst.Count; i++)
            {
                List<Protect> p = client.GetProtectData(lstPasport[i].time_start, lstPasport[i].time_end, lstPasport[i].numVDP);
                List<Protect> p1 = new List<Protect>();
                foreach (Protect protect in p)
                    if (protect.id == 72)
                        p1.Add(protect);
                // Passports without id 72 records write nothing. If no passport writes anything,
                // the file does not exist, and SendMailNTC1 handles that case.
                if (p1.Count > 0)
                {
                    // Opened in append mode, so rerunning the same range adds to the existing
                    // file.
                    StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + "/NTC1/" + $"{timeStart.ToString("yyyyMMdd")}-{timeEnd.ToString("yyyyMMdd")}.txt", true);
                    sw.WriteLine($"{lst[i].brand}\t{lstPasport[i].time_start.ToString("yyyy.MM.dd HH:mm:ss.ff")}\t{lstPasport[i].time_end.ToString("yyyy.MM.dd HH:mm:ss.ff")}");
                    foreach (Protect protect in p1)
                        sw.WriteLine($"{protect.time.ToString("yyyy.MM.dd HH:mm:ss.ff")}\t{protect.value.ToString()}");
                    sw.Close();
                }
            }
        }
    }

    public static class Mailing
    {
        private static readonly MailAddress From = new MailAddress("no-reply@plant.example", "ASCKU_32_ROBOT");
        /// <summary>
        /// One shared client on port 25, with the host taken from SMTP_HOST when that variable is
        /// set.
        /// </summary>
        private static SmtpClient Smtp = new SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "mail.plant.example", 25);
        private static string Subject = "Контроль работы SZO";
        private static string Body = "Ежедневная рассылка контроля работы водокольцевых насосов SZO на ВДП в цехе №32";

        public static void SendMail(MailAddress to, string file)
        {
            // The using declaration disposes the message and its attachment after Send, releasing
            // the file.
            using var message = new MailMessage(From, to) { Subject = Subject, Body = Body };
            message.Attachments.Add(new Attachment(file));
            Smtp.Send(message);
        }

        /// <summary>
        /// Sends the NTC1 file, or a message without an attachment when the attachment cannot be
        /// created.
        /// </summary>
        public static void SendMailNTC1(MailAddress to, string file)
        {
            using var message = new MailMessage(From, to) { Subject = "Список плавок с низской скоростью штока", Body = "Еженедельная рассылка списка плавок с низкой скоростью штока." };
            try
            {
                // Creating the attachment fails when GetNTC1 wrote no file for the range; the
                // catch then accepts any exception.
                message.Attachments.Add(new Attachment(file));
            }
            catch
            {
                message.Body += "\n В заданный период времени не было найдено подходящих плавок.";
                Console.WriteLine("Отсутствует файл для отправки.");
            }
            finally
            {
                // Runs in finally, so a message is sent whether or not the attachment was added.
                Smtp.Send(message);
            }
        }
    }

    internal class Program
    {
        /// <summary>
        /// The first argument selects the mode and the last names the mail list file; the dates
        /// come in between.
        /// </summary>
        private static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Need params.");
                return;
            }

            // Выбор адресатов, которых необходимо добавить в рассылку
            // Получаем полную информацию из файла рассылки
            string[] allTextInMaillist = File.ReadAllLines(args.Last());
            // Выделяем из этого списка валидные почтовые адреса
            List<string> emailList = new List<string>();
            // Every space-separated word in the list is tried as an address. Words that
            // MailAddress rejects, including empty ones, are dropped, and valid ones are
            // lower-cased and kept once.
            foreach (string textMessage in allTextInMaillist)
                foreach (string word in textMessage.Split(' '))
                    try
                    {
                        new MailAddress(word.ToLower());
                        if (!emailList.Contains(word.ToLower()))
                            emailList.Add(word.ToLower());
                    }
                    catch (Exception)
                    {
                    }

            // The list file has already been read by this point, before any mode's argument count
            // is checked.
            switch (args[0])
            {
                case("SZO"):
                    {
                        // Expects the mode, one date and the list file.
                        if(args.Length != 3)
                        {
                            Console.WriteLine("Wrong format");
                            Console.WriteLine("Example: Maling SZO 2020.07.14 /mail.list");
                            break;
                        }
                        //Получаем аргумент - дату
                        DateTime date = DateTime.Now;
                        try
                        {
                            // Parses year.month.day by splitting on dots; any parse or range error
                            // leaves the switch without sending anything.
                            string[] arr = args[1].Split('.');
                            date = new DateTime(Convert.ToInt32(arr[0]),
                                Convert.ToInt32(arr[1]), Convert.ToInt32(arr[2]));
                        }
                        catch
                        {
                            Console.WriteLine("Wrong format data");
                            Console.WriteLine("Example: 2020.07.14");
                            break;
                        }
                        DateTime startTime = new DateTime(date.Year, date.Month, date.Day
                            , 0, 0, 0, 0);//0:00:00 заданного дня
                        DateTime endTime = new DateTime(date.Year, date.Month, date.Day
                            , 23, 59, 59, 999);//23:59:59 заданного дня

                        // Index i−1 holds the results for vdp i, which matches PDFSZO labelling
                        // index i as number i+1.
                        List<List<SZOWork>> data = new List<List<SZOWork>>();

                        for (int i = 1; i <= 50; i++)//перебор по числу печей
                            data.Add(CollectData.GetSZOWorks(startTime, endTime, (ushort)i));

                        // startTime has the same date as date, so the file Print writes matches
                        // the path built below.
                        CreatePDF.PDFSZO(data, startTime);
                        string file = Directory.GetCurrentDirectory() + $"/SZO/" +
                $"{date.ToString("yyyy-MM-dd")}" + ".pdf";

                        // Sends one message per address, each with the same PDF attached.
                        foreach (var email in emailList)
                            Mailing.SendMail(new MailAddress(email), file);
                        break;
                    }
                case("NTC1"):
                    {
                        // Expects the mode, two dates and the list file.
                        if (args.Length != 4)
                        {
                            Console.WriteLine("Wrong format");
                            Console.WriteLine("Example: Maling NTC1 2020.07.07 2020.07.14 /mail.list");
                            break;
                        }
                        //Получаем аргументы - даты
                        DateTime date0 = DateTime.Now.AddDays(-7);
                        DateTime date1 = DateTime.Now;
                        try
                        {
                            string[] arr = args[1].Split('.');
                            date0 = new DateTime(Convert.ToInt32(arr[0]),
                                Convert.ToInt32(arr[1]), Convert.ToInt32(arr[2]));
                            arr = args[2].Split('.');
                            date1 = new DateTime(Convert.ToInt32(arr[0]),
                                Convert.ToInt32(arr[1]), Convert.ToInt32(arr[2]));
                        }
                        catch
                        {
                            Console.WriteLine("Wrong format data");
                            Console.WriteLine("Example: 2020.07.14");
                            break;
                        }
                        // The second date is exclusive in GetNTC1.
                        GenNTC1.GetNTC1(date0, date1); // Генерируем файл
                        // Must match the name GetNTC1 writes, built from the same two dates.
                        string file = Directory.GetCurrentDirectory() + $"/NTC1/" +
                        $"{date0.ToString("yyyyMMdd")}-{date1.ToString("yyyyMMdd")}.txt";
                        // Делаем рассылку
                        foreach (var email in emailList)
                            Mailing.SendMailNTC1(new MailAddress(email), file);
                        break;
                    }
                // An unknown mode sends nothing.
                default:
                    break;
            }
        }
    }
}
