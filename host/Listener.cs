// A listener set in the inspector (a persistent call): on its object's Button, Toggle, Slider or input field, it calls
// Method on Target (a method of no or one argument, or a property's setter). Being serialized, it is copied with its
// prefab and points at the copy's own target, as Unity's persistent listeners do.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evolution.Host
{
    public class Listener : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public bool HasArgument;
        public int Argument;

        private void Awake()
        {
            if (GetComponent<Button>() is Button button) button.onClick.AddListener(() => Call(Argument));
            else if (GetComponent<Toggle>() is Toggle toggle) toggle.onValueChanged.AddListener(v => Call(v));
            else if (GetComponent<Slider>() is Slider slider) slider.onValueChanged.AddListener(v => Call(v));
            else if (GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.onEndEdit.AddListener(v => Call(v));
            else if (GetComponent<InputField>() is InputField field) field.onEndEdit.AddListener(v => Call(v));
        }

        private void Call(object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = Target.GetType();
            if (type.GetProperty(Method, flags) is PropertyInfo property && property.CanWrite) { property.SetValue(Target, value); return; }
            bool withValue = HasArgument || !(GetComponent<Button>());
            foreach (MethodInfo m in type.GetMethods(flags))
                if (m.Name == Method && m.GetParameters().Length == (withValue ? 1 : 0))
                {
                    m.Invoke(Target, withValue ? new[] { value } : null);
                    return;
                }
            throw new MissingMethodException(type.Name, Method);
        }
    }
}
