/*
 * Creates view models by type, caching them when reuse is requested or when running inside the
 * designer. The static constructor builds one shared instance whose list holds the cached objects,
 * and the static Instantiate reaches that list through it. VMMainWindow always asks for reuse, so
 * every read of it returns the same view model.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace DRAVOLIX.WPF.ViewModels
{
    public class VMLocator
    {
        private static VMLocator _singleton;
        static VMLocator() 
        {
            _singleton = new VMLocator();
        }

        //=======================================
        // Colección de Istancias
        //=======================================
        private List<Object> _instanceList = new List<object>();
        private List<Object> InstanceList 
        {
            get 
            {
                return _singleton._instanceList; 
            }
            set 
            {
                _singleton._instanceList = value;
            }
        }

        //=======================================
        // Métodos de instanciación
        //=======================================
        public static object Instantiate<T>(bool reuseInstance = false)
        {
            // The `is T` test also matches cached objects of a type derived from T; the first
            // match in insertion order wins.
            if (ViewModelBase.IsInDesignModeStatic || reuseInstance)
            {
                foreach (var resource in _singleton._instanceList)
                {
                    if (resource is T)
                        return resource;
                }
            }

            // T needs a public parameterless constructor; without reuse the new object is not
            // stored, so each call returns a fresh one.
            T result = Activator.CreateInstance<T>();

            if (ViewModelBase.IsInDesignModeStatic || reuseInstance)
            {
                _singleton._instanceList.Add(result);
            }

            return result;
        }

        public static VMMainWindow VMMainWindow
        {
            get
            {
                return (VMMainWindow) Instantiate<VMMainWindow>(true);
            }
        }
    }
}
