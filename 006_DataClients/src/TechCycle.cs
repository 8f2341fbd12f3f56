/*
 * Describes one stage of a technological cycle: its start time, end time and stage code. Names
 * holds a display name for each code. Codes 3, 4 and 18 to 24 have no enum member but do have
 * placeholder names in the array, so every code from 0 to 25 has a name.
 */
using System;

namespace DataClients
{    
    public class TechCycle
    {
        /// <summary>
        /// The values are stored as ushort and used as indexes into Names.techCycle. For example,
        /// (int)Operation.melting is 10, which selects the main-mode melting name. A value above 25
        /// would fall outside the 26-entry array.
        /// </summary>
        public enum Operation: ushort
        {
            end_tech_cycle = 0,
            unloading_loading = 1,
            vacuum_welding = 2,
            welding = 5,
            cooling_welding = 6,
            looking_welding = 7,
            vacuum_melting = 8,
            breeding_bathtub = 9,
            melting = 10,
            VUR = 11,
            cooling_ingot = 12,
            unloading_kit = 13,
            vacuum_reflow = 14,
            reflow = 15,
            cooling_reflow = 16,
            overflow_metal = 17,
            check_protection = 25,
        }          
        public DateTime start;        
        public DateTime end;        
        /// <summary>
        /// An Operation value cast from an unlisted code still holds that number, and Names still
        /// has a placeholder for codes 3, 4 and 18 to 24.
        /// </summary>
        public Operation index;
    }

    /// <summary>
    /// Stage names indexed by the stage code 0-25.
    /// </summary>
    public static class Names
    {
        public static readonly string[] techCycle = { "Конец технологического цикла", //0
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
    }
}
