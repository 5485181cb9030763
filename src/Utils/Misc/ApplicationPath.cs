using System;

namespace Utils.Misc
{
    public static class ApplicationPath
    {
        /// <summary>
        /// retourne l'emplacement de l'exécutable depuis l'exécutable en cours d'exécution
        /// </summary>
        public static String CommandPath
        {
            get
            {
                String[]    args        = System.Environment.GetCommandLineArgs();
                // The program name as it was typed, possibly relative or quoted.
                String      storedName  = args[0];

                return ApplicationPath.GetDirectoryFrom(storedName);
            }
        }

        /// <summary>
        /// retourne la ligne de commande utilisée pour lancer l'exécutable courant
        /// </summary>
        public static String CommandLine
        {
            get
            {
                return System.Environment.CommandLine;
            }
        }

        /// <summary>
        /// extrait le répertoire exécutable (y compris les extentions) d'un chemin spécifié
        /// </summary>
        /// <param name="_Path">le chemin à analyser</param>
        /// <returns></returns>
        public static String GetDirectoryFrom(String _Path)
        {
            // "C:\app\x.exe" gives "C:\app", and "x.exe" gives ".". A separator at index 0 leaves
            // the path whole. A quoted path loses its closing quote with the file name and its
            // opening quote in the trim.
            int index = _Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if(index > 0) _Path = _Path.Remove(index);
            else if(index < 0) _Path = ".";
            return _Path.Trim(new Char[]{ '"' });
        }
    }
}
