/*
 * Defines two callback signatures that convert strings and 16-bit integers in opposite directions.
 */
using System;

namespace UFE_DramedorFrontEnd
{
    namespace Config
    {
        public delegate short UFE_ConfigEnumToIntCallback(String x_var);
        /// <summary>
        /// This takes an unsigned value, while the reverse callback returns a signed short.
        /// </summary>
        public delegate String UFE_ConfigEnumToStrCallback(UInt16 x_var);
    }
}
