// Stand-in for Risk of Options, not its menu: it keeps the mod's description and each option added, with its entry,
// and shows each option as its control with the entry's section, key and value.
using BepInEx.Configuration;
using RiskOfOptions.Options;
using System.Collections.Generic;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static string Description { get; private set; }
        public static List<BaseOption> Options { get; } = new List<BaseOption>();

        public static void SetModDescription(string description) => Description = description;

        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(ConfigEntryBase entry) => Entry = entry;

        public ConfigEntryBase Entry { get; }

        public override string ToString() => $"{GetType().Name,-22} [{Entry.Definition.Section}] {Entry.Definition.Key} = {Entry.BoxedValue}";
    }

    public class CheckBoxOption : BaseOption { public CheckBoxOption(ConfigEntry<bool> entry) : base(entry) { } }

    public class FloatFieldOption : BaseOption { public FloatFieldOption(ConfigEntry<float> entry) : base(entry) { } }

    public class IntFieldOption : BaseOption { public IntFieldOption(ConfigEntry<int> entry) : base(entry) { } }

    public class StringInputFieldOption : BaseOption { public StringInputFieldOption(ConfigEntry<string> entry) : base(entry) { } }
}
