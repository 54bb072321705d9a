/*
 * Wraps an integer area code and maps it to a one-letter code through a static table.
 */
using System.Collections.Generic;

namespace FenveLix.FlasherLib
{
    public class FlasherArea
    {
        public static readonly int AREA_RUNNING = 0;
        public static readonly int AREA_BOOT = 1;
        public static readonly int AREA_CURRENT = 2;
        public static readonly int AREA_BACKUP = 3;
        public static readonly int AREA_FREE = 4;

        public static readonly int AREA_ALL = 5;

        private static readonly char AREA_CBOOT = 'b';
        private static readonly char AREA_CCURRENT = 'c';
        private static readonly char AREA_CRUNNING = 'r';
        private static readonly char AREA_CFREE = 'f';
        private static readonly char AREA_CALL = 'a';

        /// <summary>
        /// Only codes listed here have a letter; ToChar throws KeyNotFoundException for any other
        /// NumValue, including AREA_BACKUP.
        /// </summary>
        private static Dictionary<int, char> ValueMapping = new Dictionary<int, char>{
            {AREA_RUNNING, AREA_CRUNNING},
            {AREA_BOOT, AREA_CBOOT},
            {AREA_CURRENT, AREA_CCURRENT},
            {AREA_FREE, AREA_CFREE},
            {AREA_ALL, AREA_CALL}
        };

        public int NumValue { get; private set; }

        public FlasherArea(int numVal)
        {
            NumValue = numVal;
        }

        public char ToChar()
        {
            return ValueMapping[NumValue];
        }
    }
}
