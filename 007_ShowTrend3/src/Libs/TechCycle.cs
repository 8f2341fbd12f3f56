/*
 * Maps a numeric cycle code to a display name and a colour. The code indexes both arrays at the
 * same position, and the colour is turned from six hex digits into a comma-separated decimal RGB
 * string.
 */
using Newtonsoft.Json.Linq;
using System;

namespace ShowTrend3.Libs
{
    public class TechCycle
    {
        /// <summary>
        /// Parallel to CycleColorHex: 26 entries, so valid codes are 0 to 25. The position in the
        /// array is the code.
        /// </summary>
        public readonly string[] CycleName = { "Конец технологического цикла", //0
            "Выгрузка-загрузка", //1
            "Вакуумирование на приварку", //2
            "Цикл 3", //3
            "Цикл 4", //4
            "Приварка", //5
            "Охлаждение приварки", //6
            "Осмотр приварки", //7
            "Вакуумирование на плавку", //8
            "Разведение ванны", //9
            "Плавка (основной режим)", //10
            "ВУР", //11
            "Охлаждение слитка", //12
            "Выгрузка комплекта", //13
            "Вакуумирование на оплавление", //14
            "Оплавление", //15
            "Охлаждение оплавыша", //16
            "Слив металла", //17
            "Цикл 18",//18
            "Цикл 19",//19
            "Цикл 20",//20
            "Цикл 21",//21
            "Цикл 22",//22
            "Цикл 23",//23
            "Цикл 24",//24
            "Проверка защит"//25
            };
        /// <summary>
        /// Each entry is six hex digits in red, green, blue order, as read by ConvertColorHexToRGB.
        /// </summary>
        public readonly string[] CycleColorHex = { "00ffff", //0
            "00ffff", //1
            "0000ff", //2
            "000000", //3
            "000000", //4
            "ff0000", //5
            "00ff00", //6
            "00ffff", //7
            "0000ff", //8
            "800080", //9
            "ff0000", //10
            "ff00ff", //11
            "00ff00", //12
            "00ffff", //13
            "0000ff", //14
            "ff0000", //15
            "00ff00", //16
            "ff00ff", //17
            "000000",  //18
            "000000", //19
            "000000", //20
            "000000", //21
            "000000", //22
            "000000", //23
            "000000", //24
            "ffff00"//25
            };

        /// <summary>
        /// Reads three two-digit hex pairs and joins their decimal values with commas; "800080"
        /// gives "128,0,128". A non-hex pair throws FormatException, and a string shorter than six
        /// characters makes Substring throw.
        /// </summary>
        public string ConvertColorHexToRGB(string hex)
        {
            string color = "";
            for (int i = 0; i < 3; i++)
            {
                byte x = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                color += x.ToString();
                if (i < 2) color += ",";
            }
            return color;
        }
    }
}
