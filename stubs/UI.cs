// Stand-in for the game's UI API: windows and their stack, widgets, text, tooltips, gizmos, keyed
// strings, messages and sounds. Drawing a window records what it draws, and the host answers its
// buttons and slider.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public abstract class Window
    {
        public bool forcePause, closeOnAccept, closeOnCancel, closeOnClickedOutside, doCloseButton, doCloseX;

        public virtual Vector2 InitialSize => new(500f, 500f);

        public virtual void OnCancelKeyPressed()
        {
            if (closeOnCancel)
            {
                Close();
            }
        }

        public abstract void DoWindowContents(Rect inRect);

        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new();

        public Window Top => Windows.LastOrDefault();

        /// <summary>An open window of the same type is replaced by the new one.</summary>
        public void Add(Window window)
        {
            Windows.RemoveAll(open => open.GetType() == window.GetType());
            Windows.Add(window);
        }

        public bool TryRemove(Window window) => Windows.Remove(window);

        /// <summary>Draws the top window, clicking button click (from 1) and setting the slider if given.</summary>
        public List<string> DrawTop(int click = 0, float? slider = null)
        {
            Window window = Top;
            Widgets.Begin(click, slider);
            window.DoWindowContents(new Rect(0f, 0f, window.InitialSize.x - 36f, window.InitialSize.y - 36f));
            if (window.doCloseButton && Widgets.ButtonText(default, "CloseButton".Translate()))
            {
                window.Close();
            }
            return Widgets.drawn;
        }

        /// <summary>Passes an Escape key press to the top window.</summary>
        public void PressEscape()
        {
            Event.current = new Event();
            Top?.OnCancelKeyPressed();
            Event.current = null;
        }
    }

    public static class Find
    {
        public static WindowStack WindowStack = new();
    }

    public static class Widgets
    {
        internal static List<string> drawn = new();
        private static int click, buttons;
        private static float? slider;

        internal static void Begin(int clickedButton, float? sliderValue)
        {
            drawn = new List<string>();
            click = clickedButton;
            buttons = 0;
            slider = sliderValue;
        }

        public static void ThingIcon(Rect rect, Thing thing) => drawn.Add("icon " + thing.def.label);

        public static void Label(Rect rect, string label) => drawn.Add("label " + label);

        /// <summary>
        /// Buttons are numbered in draw order from 1 across one DrawTop call, and only the one
        /// matching the host's click returns true; the game's version answers a real mouse click.
        /// </summary>
        public static bool ButtonText(Rect rect, string label)
        {
            drawn.Add($"button {++buttons}: {label}");
            return buttons == click;
        }

        public static float HorizontalSlider(Rect rect, float value, float leftValue, float rightValue, bool middleAlignment = false)
        {
            value = slider.HasValue ? Math.Max(leftValue, Math.Min(rightValue, slider.Value)) : value;
            drawn.Add($"slider {value} ({leftValue} to {rightValue})");
            return value;
        }

        /// <summary>
        /// Empty here: nothing is clipped or scrolled, so rows outside outRect are still recorded.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
        }

        public static void EndScrollView()
        {
        }

        public static void DrawAltRect(Rect rect)
        {
        }
    }

    public enum GameFont
    {
        Small
    }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;

        /// <summary>Every character is 7 pixels wide.</summary>
        public static Vector2 CalcSize(string text) => new(text.Length * 7f, 22f);
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string text) => Widgets.drawn.Add("tip " + text);
    }

    public abstract class Gizmo
    {
    }

    public class Command : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text) => this.text = text;

        public static implicit operator string(TaggedString taggedString) => taggedString.text;

        public override string ToString() => text;
    }

    public static class Translator
    {
        /// <summary>The loaded strings by key; a missing key translates to itself.</summary>
        internal static Dictionary<string, string> keyed = new();

        public static TaggedString Translate(this string key) => new(keyed.TryGetValue(key, out string text) ? text : key);
    }

    public class MessageTypeDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    public static class Messages
    {
        public static List<string> Recorded = new();

        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            // Recorded and printed rather than shown on screen.
            Recorded.Add(text);
            Console.WriteLine("message: " + text);
        }
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static List<string> Played = new();

        public static void PlayOneShot(this SoundDef soundDef, TargetInfo info)
        {
            // Recorded and printed; no sound is played.
            Played.Add($"{soundDef.defName} at {info.Cell}");
            Console.WriteLine($"sound: {soundDef.defName} at {info.Cell}");
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class TexCommand
    {
        public static readonly Texture2D DropCarriedPawn = new() { name = "UI/Commands/DropCarriedPawn" };
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef RejectInput = new() { defName = "RejectInput" };
    }
}
