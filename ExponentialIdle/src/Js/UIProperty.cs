/*
 * Holds one script-visible property of a ViewProxy: the stored value, plus optional lambdas to
 * read and write the view, a converter and a validator. Set hands the value and SetValue to the
 * control's CreateAction or CreateSetter. SetValue converts, validates and stores the value at
 * once but queues the view write. FetchValue reads the view and queues the copy back into the
 * stored value.
 */
using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
    internal class UIProperty<T>
    {
        private T _value = default;
        private ViewProxy _control = default;
        private string _name = default;
        private Func<T> _getValue = default;
        private Action<T> _setValue = default;
        private Func<object, object> _convertValue = default;
        private Action<T> _assertValue = default;
        private long _modelActionId = default;
        private long _uiActionId = default;

        /// <summary>
        /// This is computed once per closed type and decides between CreateAction and CreateSetter
        /// in Set. It is true for T = Action and false for bool or ColorProxy.
        /// </summary>
        private static bool _isDelegate = typeof(T).IsSubclassOf(typeof(MulticastDelegate));

        public UIProperty(ViewProxy control, IDictionary<string, object> parameters, string name, Func<T> getter = null, Action<T> setter = null, Func<object, object> convert = null, Action<T> validate = null)
        {
            _control = control;
            _name = name;
            _getValue = getter;
            _setValue = setter;
            _convertValue = convert;
            _assertValue = validate;

            _modelActionId = control.AllocateTemporaryModelActionId();
            _uiActionId = control.AllocateTemporaryUIActionId();

            // Set the property value if it exists as a parameter
            if (parameters.ContainsKey(name))
            {
                // Set consumes the property
                Set(parameters[name]);
                // Removing the entry leaves only unclaimed parameters for the base InitializeImpl.
                // The dictionary must therefore be writable whenever the name is present.
                parameters.Remove(name);
            }
            else if (control.TryGetDefaultValue(name, out object defaultValue))
            {
                // A default is cast to T before SetValue runs, so its boxed type must already
                // match T. The converter only ever sees the cast result.
                SetValue((T)defaultValue);
            }
            else if (getter != null)
            {
                _value = getter();
            }
        }

        /// <summary>
        /// The form called with named arguments (proxy:, name:, assertion:, prepare:). The name is
        /// always given, by name; it stands last so that positional calls keep binding to the
        /// constructor above.
        /// </summary>
        public UIProperty(ViewProxy proxy, IDictionary<string, object> parameters, Func<T> getter = null, Action<T> setter = null, Action<T> assertion = null, Func<object, object> prepare = null, string name = null)
            : this(proxy, parameters, name, getter, setter, prepare, assertion)
        {
        }

        public T Get()
        {
            return _value;
        }

        public void Set(object value)
        {
            AssertionHelper.AssertNotNull(_name, value);

            if (_isDelegate)
            {
                _control.CreateAction<T>(_name, value, SetValue);
            }
            else
            {
                _control.CreateSetter<T>(_name, value, SetValue);
            }
        }

        internal void FetchValue()
        {
            if (_getValue != null)
            {
                T value = _getValue();
                _control.RegisterForTemporaryModelLast(_modelActionId, () =>
                {
                    _value = value;
                });
            }
        }

        /// <summary>
        /// Writes the stored value with no conversion, validation or view update.
        /// </summary>
        public void SetInternalValue(T value)
        {
            _value = value;
        }

        private void SetValue(object value)
        {
            // Convert to the expected type
            T castValue = (T)(_convertValue?.Invoke(value) ?? value);

            // Assert it
            _assertValue?.Invoke(castValue);

            // Store the new value
            _value = castValue;

            // Set the value if necessary
            if (_setValue != null)
            {
                // _value is already updated above, so Get returns the new value before the queued
                // setter reaches the view.
                _control.RegisterForTemporaryUILast(_uiActionId, () =>
                {
                    _setValue(castValue);
                });
            }
        }
    }
}
