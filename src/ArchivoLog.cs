using System;
using System.IO;

namespace Solmemex
{
    /// <summary>
    /// Appends one line per call (date and time, then the text) to NombreArchivo, opening and closing
    /// the file each time, since several instances write to the same log.
    /// </summary>
    public class ArchivoLog
    {
        public String NombreArchivo { get; set; } = "log.txt";

        public void AgregaLog(String texto, bool correcto)
        {
            File.AppendAllText(NombreArchivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (correcto ? " " : " ERROR ") + texto + Environment.NewLine);
        }
    }
}
