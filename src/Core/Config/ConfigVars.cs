/*
 * Holds in-memory settings, each with a category, a name and one typed value; ConfigStringVar,
 * ConfigBoolVar and ConfigIntVar fix the type. Writing val stores the value and then raises
 * OnChanged, so handlers read the new value through val.
 */
using System;

namespace Carbon.Core
{
    /// <summary>
    /// A named setting held in memory: setting val raises OnChanged.
    /// </summary>
    public abstract class ConfigVar<T>
    {
        // --- Fields ---
        private T mValue;

        // --- Properties ---
        public string Category { get; }

        public string Name { get; }

        public T val
        {
            get => mValue;
            set
            {
                // The value is stored before OnChanged runs, so handlers see it. The event fires
                // on every write, even when the new value equals the old one.
                mValue = value;
                OnChanged?.Invoke();
            }
        }

        // --- Events ---
        public event Action OnChanged;

        // --- Constructors ---
        protected ConfigVar(string category, string name, T defaultValue)
        {
            Category = category;
            Name = name;
            // Writes the field directly, so setting the default raises no OnChanged.
            mValue = defaultValue;
        }
    }

    public sealed class ConfigStringVar : ConfigVar<string>
    {
        public ConfigStringVar(string category, string name, string defaultValue)
            : base(category, name, defaultValue)
        {
        }
    }

    public sealed class ConfigBoolVar : ConfigVar<bool>
    {
        public ConfigBoolVar(string category, string name, bool defaultValue)
            : base(category, name, defaultValue)
        {
        }
    }

    public sealed class ConfigIntVar : ConfigVar<int>
    {
        public ConfigIntVar(string category, string name, int defaultValue)
            : base(category, name, defaultValue)
        {
        }
    }
}
