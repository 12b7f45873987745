// Stand-in for the game's player and its user interface state (Character, Player, MessageHud, Chat,
// Console, TextInput, Minimap, Menu, Localization): the game can't be had here. Each flag is set by
// the host or a test and is off by default.
using UnityEngine;

public class Character : MonoBehaviour
{
}

public class Player : Character
{
    public static Player m_localPlayer;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.ShowMessage(type, msg);
}

public static class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    /// <summary>The last message shown, for the host or a test to read.</summary>
    public static string s_lastMessage;

    public static void ShowMessage(MessageType type, string text)
    {
        s_lastMessage = text;
        System.Console.WriteLine("[" + type + "] " + text);
    }
}

public class Chat
{
    public static Chat instance = new Chat();
    public bool m_hasFocus;

    public bool HasFocus() => m_hasFocus;
}

public static class Console
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public static class TextInput
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public static class Minimap
{
    public static bool s_inTextInput;

    public static bool InTextInput() => s_inTextInput;
}

public static class Menu
{
    public static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class Localization
{
    public static Localization instance = new Localization();
    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;
}
