using System;
using System.Collections.Generic;

namespace MyMath
{
    class FuncManager
    {
        /// <summary>
        /// Interpolates linearly between neighbouring keys. Before the first or past the last key
        /// the first or last segment goes on. An empty list gives defaultValue, and a list of one
        /// key gives that key's value.
        /// </summary>
        public static Func<double, double> GetLerpFromSortedList(SortedList<double, double> list, double defaultValue)
        {
            IList<double> keys = list.Keys;
            IList<double> values = list.Values;
            if (keys.Count == 0)
                return x => defaultValue;
            if (keys.Count == 1)
                return x => values[0];

            return x =>
            {
                int i = 1;
                while (i < keys.Count - 1 && x > keys[i])
                    i++;
                return values[i - 1] + (values[i] - values[i - 1]) * (x - keys[i - 1]) / (keys[i] - keys[i - 1]);
            };
        }
    }
}
