/*
 * Keeps a per-type factory registry so windows can be built by type without the caller knowing
 * their constructors. A caller first registers a factory with the RegistryCreator<T> overload that
 * matches the argument count (zero, one or two objects). It later calls the CreateWindow<T>
 * overload with the same count, which looks up typeof(T) and casts the boxed result back to T.
 * Each argument count has its own dictionary, created on its first registration.
 */
using PellaRa.BridaRa.View.UI.Windows;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public static class ControlCreator
    {
        static Dictionary<Type, Func<object>> _controlCreators;
        static Dictionary<Type, Func<object, object>> _controlCreatorsWithOneParam;
        static Dictionary<Type, Func<object, object, object>> _controlCreatorsWithTwoParam;


        /// <summary>
        /// Throws if no zero-argument factory was registered for T; a one- or two-argument
        /// registration does not satisfy this overload.
        /// </summary>
        public static T CreateWindow<T>()
        {
            object newInstance = _controlCreators[typeof(T)]();
            return (T)newInstance;
        }
        public static T CreateWindow<T>(object param1)
        {
            object newInstance = _controlCreatorsWithOneParam[typeof(T)](param1);
            return (T)newInstance;
        }
        public static T CreateWindow<T>(object param1, object param2)
        {
            object newInstance = _controlCreatorsWithTwoParam[typeof(T)](param1, param2);
            return (T)newInstance;
        }

        public static void RegistryCreator<T>(Func<T> creator)
        {
            if (_controlCreators == null)
            {
                _controlCreators = new Dictionary<Type, Func<object>>();
            }

            // Dictionary.Add throws ArgumentException when T already has a factory of this
            // argument count, so each type can be registered once per overload.
            _controlCreators.Add(typeof(T), () =>
            {
                return creator();
            });
        }

        public static void RegistryCreator<T>(Func<object, T> creator)
        {
            if (_controlCreatorsWithOneParam == null)
            {
                _controlCreatorsWithOneParam = new Dictionary<Type, Func<object, object>>();
            }

            _controlCreatorsWithOneParam.Add(typeof(T), (param1) =>
            {
                return creator(param1);
            });
        }


        public static void RegistryCreator<T>(Func<object, object, T> creator)
        {
            if (_controlCreatorsWithTwoParam == null)
            {
                _controlCreatorsWithTwoParam = new Dictionary<Type, Func<object, object, object>>();
            }

            _controlCreatorsWithTwoParam.Add(typeof(T), (param1, param2) =>
            {
                return creator(param1, param2);
            });
        }
    }
}
