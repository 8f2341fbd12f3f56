/*
 * Static helpers that turn a raw byte into a character and a Unix timestamp into a local DateTime.
 * Both are pure functions with no shared state.
 */
using System;

namespace DataClients
{
    public static class Converter
    {
        /// <summary>
        /// Maps one byte to one char. Listed codes go to fixed characters, and every other code
        /// falls through to Convert.ToChar.
        /// </summary>
        public static char ConvertByteToChar(byte b)
        {
            switch (b)
            {
                // A zero byte becomes a space, not a NUL character.
                case 0:
                    return ' ';
                case 9:
                    return '\t';
                case 10:
                    return '\n';
                // 128 to 159 give upper-case А to Я in alphabet order. 160 to 175 give а to п, for
                // example 160 gives а and 175 gives п.
                case 128:
                    return 'А';
                case 129:
                    return 'Б';
                case 130:
                    return 'В';
                case 131:
                    return 'Г';
                case 132:
                    return 'Д';
                case 133:
                    return 'Е';
                case 134:
                    return 'Ж';
                case 135:
                    return 'З';
                case 136:
                    return 'И';
                case 137:
                    return 'Й';
                case 138:
                    return 'К';
                case 139:
                    return 'Л';
                case 140:
                    return 'М';
                case 141:
                    return 'Н';
                case 142:
                    return 'О';
                case 143:
                    return 'П';
                case 144:
                    return 'Р';
                case 145:
                    return 'С';
                case 146:
                    return 'Т';
                case 147:
                    return 'У';
                case 148:
                    return 'Ф';
                case 149:
                    return 'Х';
                case 150:
                    return 'Ц';
                case 151:
                    return 'Ч';
                case 152:
                    return 'Ш';
                case 153:
                    return 'Щ';
                case 154:
                    return 'Ъ';
                case 155:
                    return 'Ы';
                case 156:
                    return 'Ь';
                case 157:
                    return 'Э';
                case 158:
                    return 'Ю';
                case 159:
                    return 'Я';
                case 160:
                    return 'а';
                case 161:
                    return 'б';
                case 162:
                    return 'в';
                case 163:
                    return 'г';
                case 164:
                    return 'д';
                case 165:
                    return 'е';
                case 166:
                    return 'ж';
                case 167:
                    return 'з';
                case 168:
                    return 'и';
                case 169:
                    return 'й';
                case 170:
                    return 'к';
                case 171:
                    return 'л';
                case 172:
                    return 'м';
                case 173:
                    return 'н';
                case 174:
                    return 'о';
                case 175:
                    return 'п';
                // Codes 176 to 223 have no case here and reach the default. The lower-case run
                // goes on from 224 (р) to 239 (я).
                case 224:
                    return 'р';
                case 225:
                    return 'с';
                case 226:
                    return 'т';
                case 227:
                    return 'у';
                case 228:
                    return 'ф';
                case 229:
                    return 'х';
                case 230:
                    return 'ц';
                case 231:
                    return 'ч';
                case 232:
                    return 'ш';
                case 233:
                    return 'щ';
                case 234:
                    return 'ъ';
                case 235:
                    return 'ы';
                case 236:
                    return 'ь';
                case 237:
                    return 'э';
                case 238:
                    return 'ю';
                case 239:
                    return 'я';
                // 240 and 241 are the only codes for Ё and ё.
                case 240:
                    return 'Ё';
                case 241:
                    return 'ё';
                // Convert.ToChar returns the char with the same numeric code. So 65 gives 'A', and
                // an unlisted high code such as 200 gives U+00C8.
                default:
                    return Convert.ToChar(b);
            }
        }

        /// <summary>
        /// Counts seconds from 1970-01-01 00:00, then adds a fixed five hours. For example, 0 gives
        /// 1970-01-01 05:00 and 86400 gives 1970-01-02 05:00. A negative stamp goes back before
        /// 1970.
        /// </summary>
        public static DateTime ConvertUnixTimeToDateTime(int unixTimeStamp)
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The offset is a constant. It does not depend on the machine's time zone or daylight
            // saving, and the result has DateTimeKind.Unspecified.
            dt = dt.AddSeconds(unixTimeStamp).AddHours(5);
            return dt;
        }
    }
}
