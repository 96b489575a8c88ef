using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using System.IO;

namespace DRAVOLIX.WPF.ViewModels.Base
{
    /// <summary>
    /// Base view model: busy state mirrored into ViewEnabled, dialog result for closing the view,
    /// and the application title read from a file.
    /// </summary>
    public abstract class VMBase : ViewModelBase
    {
        private object[] _parameters;
        private bool _isBusy;
        private bool? _dialogResult;
        private object _resultValue;

        //=======================================
        // Propiedades
        //=======================================
        public object[] Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
                // Runs on every assignment, including null or the same array again, so derived
                // classes must handle repeated and null calls.
                ParametersLoaded();
            }
        }
        public abstract void ParametersLoaded();

        /// <summary>
        /// Indica si en procesando algo, será consultada cada vez que se quiera hacer algo
        /// para saber si no hay nada en cola.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                // ViewEnabled always ends up as the inverse of IsBusy, overwriting any value set
                // on it directly.
                ViewEnabled = !IsBusy;
            }
        }

        private bool _viewEnabled = true;
        public bool ViewEnabled 
        {
            get
            {
                return _viewEnabled;
            }
            set
            {
                _viewEnabled = value;
                RaisePropertyChanged(() => ViewEnabled);
            }
        }

        /// <summary>
        /// El resultado de dialogo que tendrá la vista correspondiente al modelo
        /// </summary>
        public bool? DialogResult 
        {
            get
            {
                return _dialogResult;
            }
            // DialogResult changes only through CloseView.
            private set
            {
                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        /// <summary>
        /// Resultado del dialogo realizado.
        /// </summary>
        public object ResultValue 
        {
            get
            {
                return _resultValue;
            }

            private set
            {
                _resultValue = value;
                RaisePropertyChanged(() => ResultValue);
            }
        }

        /// <summary>
        /// Cierra la vista asociada a la isntancia del modeo con el VM.
        /// </summary>
        /// <param name="resultadoDialogo">True si se pulso Ok, false si Cancelar</param>
        /// <param name="valorResultado">Si fue un dialogo o solo póner null, si fue u listado puede ser
        /// un Id</param>
        public void CloseView(bool resultadoDialogo = false, object valorResultado = null)
        {
            // ResultValue is set before DialogResult, so anything reacting to the DialogResult
            // change already sees the result value.
            ResultValue = valorResultado;
            DialogResult = resultadoDialogo;
        }

        /// <summary>
        /// Título de la aplicación que aparecerá en todas las ventanas y por computción en la
        /// barra de establecer
        /// </summary>
        private string _appTitle;
        /// <summary>
        /// A relative path resolves against the process's current directory, which need not be the
        /// executable's folder.
        /// </summary>
        private string AppTitleFileName = "versioninfo.txt";
        public string AppTitle 
        {
            get { return _appTitle; }
            set
            {
                _appTitle = value;
                RaisePropertyChanged(() => AppTitle);
            }
        }

        //=======================================
        // Constructor
        //=======================================
        public VMBase()
        {
            // Any read failure, such as a missing or locked file, leaves the fallback title.
            try
            {
                AppTitle = File.ReadAllText(AppTitleFileName);
            }
            catch
            {
                AppTitle = "<no title>";
            }
        }
    }
}
