// Stand-in for the On.* hooks that MonoMod's HookGen makes for Risk of Rain 2: the hook events the plugin adds to,
// chained as MonoMod chains them, and called by the game's methods in stubs/RoR2.cs.
using System;

namespace On
{
    internal static class HookChain
    {
        // Each hook is handed the chain before it as orig: the hook added last runs first, and the game's own part last.
        internal static TOrig Build<THook, TOrig>(THook hooks, TOrig game, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            foreach (THook hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>()) game = wrap(hook, game);
            return game;
        }
    }
}

namespace On.RoR2
{
    public static class SceneDirector
    {
        public delegate void orig_PopulateScene(global::RoR2.SceneDirector self);
        public delegate void hook_PopulateScene(orig_PopulateScene orig, global::RoR2.SceneDirector self);
        public static event hook_PopulateScene PopulateScene;

        internal static void Call(global::RoR2.SceneDirector self, orig_PopulateScene game) => HookChain.Build(PopulateScene, game, (hook, orig) => s => hook(orig, s))(self);
    }

    public static class BossGroup
    {
        public delegate void orig_DropRewards(global::RoR2.BossGroup self);
        public delegate void hook_DropRewards(orig_DropRewards orig, global::RoR2.BossGroup self);
        public static event hook_DropRewards DropRewards;

        internal static void Call(global::RoR2.BossGroup self, orig_DropRewards game) => HookChain.Build(DropRewards, game, (hook, orig) => s => hook(orig, s))(self);
    }

    public static class HalcyoniteShrineInteractable
    {
        public delegate void orig_DropRewards(global::RoR2.HalcyoniteShrineInteractable self);
        public delegate void hook_DropRewards(orig_DropRewards orig, global::RoR2.HalcyoniteShrineInteractable self);
        public static event hook_DropRewards DropRewards;

        internal static void Call(global::RoR2.HalcyoniteShrineInteractable self, orig_DropRewards game) => HookChain.Build(DropRewards, game, (hook, orig) => s => hook(orig, s))(self);
    }
}

namespace On.RoR2.UI.MainMenu
{
    public static class MainMenuController
    {
        public delegate void orig_Start(global::RoR2.UI.MainMenu.MainMenuController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.UI.MainMenu.MainMenuController self);
        public static event hook_Start Start;

        internal static void Call(global::RoR2.UI.MainMenu.MainMenuController self, orig_Start game) => HookChain.Build(Start, game, (hook, orig) => s => hook(orig, s))(self);
    }
}
