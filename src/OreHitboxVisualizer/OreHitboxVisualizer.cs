/*
 * Loads the settings from the plugin's own config file, patches the game through Harmony, and each
 * frame handles the toggle key and then drives HitboxManager.Tick. A change to any of the four
 * appearance settings calls HitboxManager.OnAppearanceChanged, so existing boxes are rebuilt. On
 * destruction the patches are removed and all visuals are freed.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OreHitboxVisualizer
{
    /// <summary>
    /// The enum is bound by name in the config file, so renaming a member drops a saved setting back
    /// to Collision.
    /// </summary>
    public enum HitboxMode
    {
        Collision,
        Support
    }

    /// <summary>
    /// Registers the plugin with BepInEx under the GUID, name and version constants below.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class OreHitboxVisualizerPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "ixrizo.OreHitboxVisualizer";
        public const string ModName = "OreHitboxVisualizer";
        public const string ModVersion = "1.0.0";
        /// <summary>
        /// Base name of the plugin's own config file in the BepInEx config folder.
        /// </summary>
        internal const string FilePrefix = "OreHitboxVisualizer.ixrizo";

        /// <summary>
        /// Static so that the patches and HitboxManager can log and read settings without an
        /// instance.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigFile MainConfig;
        private Harmony m_harmony;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<bool> PickaxeOnly;
        internal static ConfigEntry<HitboxMode> Mode;
        internal static ConfigEntry<float> HideDistance;
        internal static ConfigEntry<float> HideAfterSeconds;
        internal static ConfigEntry<bool> ShowNodeCount;
        internal static ConfigEntry<Color> CollidingColor;
        internal static ConfigEntry<Color> FreeColor;
        internal static ConfigEntry<float> LineThickness;
        internal static ConfigEntry<bool> HideHiddenEdges;

        private void Awake()
        {
            Log = Logger;
            // saveOnInit is true, so the file is written as soon as it is created.
            MainConfig = new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, FilePrefix + ".cfg"), true, Info.Metadata);

            Enabled = MainConfig.Bind("1 - General", "Enabled", true,
                "true = hitboxes are shown after hitting an ore. Toggled in game with ToggleKey (the state is saved).");
            ToggleKey = MainConfig.Bind("1 - General", "ToggleKey", new KeyboardShortcut(KeyCode.L),
                "Key to show / hide the hitboxes.");
            PickaxeOnly = MainConfig.Bind("1 - General", "PickaxeOnly", true,
                "true = hitboxes only appear when hitting the rock with a pickaxe; false = any weapon or tool.");
            Mode = MainConfig.Bind("1 - General", "Mode", HitboxMode.Collision,
                "Collision = a piece is red when its hitbox touches anything outside its own deposit (ground, other rocks, buildings), or is buried below the terrain surface, and green otherwise. Other pieces of the same deposit are ignored.\nSupport = a piece is red when the game considers it supported and green when it will break off on the next mined piece (exact vanilla support logic).");
            HideDistance = MainConfig.Bind("1 - General", "HideDistance", 40f,
                "The hitboxes of a rock are removed when you move farther than this (metres). Hit it again to show them again.");
            HideAfterSeconds = MainConfig.Bind("1 - General", "HideAfterSeconds", 0f,
                "Seconds since the last hit after which the hitboxes are removed. 0 = never (only by distance).");
            ShowNodeCount = MainConfig.Bind("1 - General", "ShowNodeCount", true,
                "true = when you aim at a deposit, a line under its name shows how many nodes (pieces) it has, how many are colliding and how many are free.");

            CollidingColor = MainConfig.Bind("2 - Appearance", "CollidingColor", new Color(1f, 0.15f, 0.15f, 1f),
                "Colour of a piece whose hitbox is colliding with something.");
            FreeColor = MainConfig.Bind("2 - Appearance", "FreeColor", new Color(0.15f, 1f, 0.2f, 1f),
                "Colour of a piece whose hitbox is not colliding with anything.");
            LineThickness = MainConfig.Bind("2 - Appearance", "LineThickness", 0.03f,
                "Thickness of the hitbox edges (metres).");
            HideHiddenEdges = MainConfig.Bind("2 - Appearance", "HideHiddenEdges", true,
                "true = only the edges you can actually see are drawn: edges behind the rock or the terrain are hidden, and free (green) edges are also hidden behind other hitboxes. Colliding (red) edges are never hidden by other hitboxes.\nfalse = every edge is drawn through everything.");

            // These four settings are read only when a material or area visual is created, so a
            // change has to drop those objects before it can show.
            CollidingColor.SettingChanged += (s, e) => HitboxManager.OnAppearanceChanged();
            FreeColor.SettingChanged += (s, e) => HitboxManager.OnAppearanceChanged();
            LineThickness.SettingChanged += (s, e) => HitboxManager.OnAppearanceChanged();
            HideHiddenEdges.SettingChanged += (s, e) => HitboxManager.OnAppearanceChanged();

            // The Harmony id is the GUID: PatchAll applies every [HarmonyPatch] class in this
            // assembly, and UnpatchSelf later removes only the patches made under this id.
            m_harmony = new Harmony(ModGuid);
            m_harmony.PatchAll();
            Log.LogInfo(ModName + " " + ModVersion + " loaded.");
        }

        private void Update()
        {
            // IsDown is true only on the frame the key is pressed; CanUseHotkeys stops the key
            // from toggling while the player is typing.
            if (ToggleKey.Value.IsDown() && CanUseHotkeys())
            {
                // Assigning Value updates the config entry, so the state is stored with the other
                // settings.
                Enabled.Value = !Enabled.Value;
                string msg = IsSpanish()
                    ? (Enabled.Value ? "Hitbox de minerales: visible" : "Hitbox de minerales: oculta")
                    : (Enabled.Value ? "Ore hitboxes: shown" : "Ore hitboxes: hidden");
                Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, msg);
            }

            // Runs every frame whether or not the key was pressed, and after the toggle, so a
            // change takes effect in the same frame.
            HitboxManager.Tick();
        }

        private void OnDestroy()
        {
            m_harmony?.UnpatchSelf();
            // Unpatching first stops new hits from creating visuals before the teardown.
            HitboxManager.Shutdown();
        }

        private static bool CanUseHotkeys()
        {
            if (Player.m_localPlayer == null)
                return false;
            if (Chat.instance != null && Chat.instance.HasFocus())
                return false;
            // Also blocked while the console, a text input, the minimap text field or a menu is
            // open.
            return !Console.IsVisible() && !TextInput.IsVisible() && !Minimap.InTextInput() && !Menu.IsVisible();
        }

        internal static bool IsSpanish()
        {
            // Null when no localization instance exists, which makes IsSpanish false and the
            // messages fall back to English.
            string lang = Localization.instance?.GetSelectedLanguage();
            return lang == "Spanish" || lang == "Spanish_LatAm";
        }
    }
}
