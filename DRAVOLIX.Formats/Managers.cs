/*
 * Keeps one prototype of each registered format handler. It uses them to pick a handler for a path
 * and to build a file-dialog filter string from all registered extensions. GetFromFile returns a
 * fresh, already loaded instance of the matching type, so callers never share a prototype's state.
 */
using DRAVOLIX.Formats.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DRAVOLIX.Formats
{
    public class Managers
    {
        #region Fields

        private static Managers _instance;

        private List<IFormatManager> _registeredFormats;

        #endregion

        #region Properties

        public static Managers Instance => _instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used, so Instance is ready on first access.
        /// </summary>
        static Managers()
        {
            _instance = new Managers();
        }

        public Managers()
        {
            RegisterFormats();
        }

        private void RegisterFormats()
        {
            _registeredFormats = new List<IFormatManager>();

            _registeredFormats.Add(new ImageManager());
        }

        #endregion

        #region Public

        public IFormatManager GetFromFile(string filePath)
        {
            // First throws InvalidOperationException when no registered handler accepts the file's
            // extension.
            IFormatManager registeredFormat = _registeredFormats
                .First(x => x.CanHandleFile(filePath));

            IFormatManager instance = (IFormatManager)Activator.CreateInstance(registeredFormat.GetType());
            instance.LoadFile(filePath);

            return instance;
        }

        public string GetExtensionList()
        {
            StringBuilder Sb = new StringBuilder();
            string[] allExtensions = _registeredFormats.SelectMany(x => x.FileExtensionList).ToArray();

            // Every entry but the last gets a "; " separator, so the current list yields "Image
            // files|*.jpg; *.bmp; *.png; *.tiff; *.gif".
            for (int i = 0; i < allExtensions.Length; i++)
            {
                if (i < allExtensions.Length - 1)
                {
                    Sb.Append($"*{allExtensions[i]}; ");
                }
                else
                {
                    Sb.Append($"*{allExtensions[i]}");
                }
            }

            return $"Image files|{Sb.ToString()}";
        }
        #endregion
    }
}
