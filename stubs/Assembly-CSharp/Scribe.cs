/*
 * Stand-in of the game's save system (not the game's code): one XML file, written and read back
 * through the same Look calls; values as text, defs by defName, deep lists as <li> elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    /// <summary>
    /// Only three phases here; the game's LoadSaveMode also has cross-reference and post-load
    /// phases that run after LoadingVars.
    /// </summary>
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public enum LookMode
    {
        Deep
    }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;

        /// <summary>Writes the target's data to the file.</summary>
        public static void SaveState(string path, string rootName, IExposable target)
        {
            curNode = new XElement(rootName);
            mode = LoadSaveMode.Saving;
            try
            {
                target.ExposeData();
                curNode.Save(path);
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
            }
        }

        /// <summary>Reads the file's data into the target.</summary>
        public static void LoadState(string path, IExposable target)
        {
            curNode = XElement.Load(path);
            mode = LoadSaveMode.LoadingVars;
            try
            {
                target.ExposeData();
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
            }
        }

        /// <summary>Saving makes a child node; loading steps into it and returns false when the file has none.</summary>
        public static bool EnterNode(string name)
        {
            XElement child = mode == LoadSaveMode.Saving ? new XElement(name) : curNode.Element(name);
            if (child == null)
                return false;
            if (mode == LoadSaveMode.Saving)
                curNode.Add(child);
            curNode = child;
            return true;
        }

        public static void ExitNode()
        {
            curNode = curNode.Parent;
        }

        internal static void WriteValue(string name, string text)
        {
            curNode.Add(new XElement(name, text));
        }

        /// <summary>The text saved under name, or null when there is none.</summary>
        internal static string ReadValue(string name)
        {
            return curNode.Element(name)?.Value;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // Every value is written, even one equal to defaultValue; the game's Scribe_Values
                // skips such a value unless told to force it.
                Scribe.WriteValue(label, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                string text = Scribe.ReadValue(label);
                if (text == null)
                    value = defaultValue;
                else if (typeof(T) == typeof(IntVec3))
                    value = (T)(object)IntVec3.FromString(text);
                else if (typeof(T) == typeof(Rot4))
                    value = (T)(object)Rot4.FromString(text);
                else
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.WriteValue(label, value?.defName);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = DefDatabase<T>.GetNamed(Scribe.ReadValue(label) ?? "");
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>Deep mode: each element saves and loads itself, built anew on loading.</summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode) where T : IExposable, new()
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.EnterNode(label);
                foreach (T item in list ?? new List<T>())
                {
                    Scribe.EnterNode("li");
                    item.ExposeData();
                    Scribe.ExitNode();
                }
                Scribe.ExitNode();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars && Scribe.EnterNode(label))
            {
                list = new List<T>();
                foreach (XElement li in Scribe.curNode.Elements("li").ToList())
                {
                    // Always builds a plain T; the game's deep loading can build a saved subclass
                    // named in the node.
                    T item = new T();
                    Scribe.curNode = li;
                    item.ExposeData();
                    Scribe.ExitNode();
                    list.Add(item);
                }
                Scribe.ExitNode();
            }
        }
    }
}
