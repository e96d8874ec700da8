/*
 * Defines a callback type taking one file name and returning nothing.
 */
using System.IO;

using System.Windows.Forms;
using Newtonsoft.Json;

namespace UFE_DramedorFrontEnd.File {
    /// <summary>
    /// Any void method with one string parameter fits here.
    /// </summary>
    public delegate void UFE_FileReadWriteXmlFunc(string x_fileName);
}
