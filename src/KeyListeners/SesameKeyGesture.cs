/*
 * Represents a key plus its modifiers as a value that serves as a dictionary key and is stored in
 * settings as a string. ToString and fromString round-trip through WPF's
 * KeyGestureValueSerializer. When KeyGesture rejects the combination, such as a letter key with no
 * modifiers, both fall back to the bare Key enum name. Equality and hashing use only Key and
 * Modifiers, so two separately built gestures with the same fields match.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;
using System.Configuration;

namespace OpenSesameApp.KeyListeners
{
    /// <summary>
    /// Class to keep track of hotkeys.
    /// Includes Key + Modifiers.
    /// 
    /// Used with the Hotkey Helper
    /// </summary>
    [TypeConverter(typeof(SesameKeyGestureConverter))]
    [SettingsSerializeAs(SettingsSerializeAs.String)]
    public class SesameKeyGesture
    {
        public Key Key { get; set; }
        public ModifierKeys Modifiers { get; set; }

        /// <summary>
        /// The default instance is Key.None with no modifiers.
        /// </summary>
        public SesameKeyGesture() : this(Key.None, ModifierKeys.None) { }
        public SesameKeyGesture(Key key) : this(key, ModifierKeys.None) { }
        public SesameKeyGesture(Key key, ModifierKeys modifiers)
        {
            this.Key = key;
            this.Modifiers = modifiers;
        }

        public override string ToString()
        {
            try
            {
                KeyGesture keyGesture = new KeyGesture(this.Key, this.Modifiers);
                return new KeyGestureValueSerializer().ConvertToString(keyGesture, null);
            }
            catch
            {
                try
                {
                    return this.Key.ToString();
                }
                catch
                {
                    // Last resort so that ToString never throws.
                    return "Null";
                }
            }
        }

        /// <summary>
        /// Returns null when neither parse succeeds, so callers must check. For example, "Ctrl+S"
        /// parses through the serializer, while "A" fails there and Enum.Parse yields Key.A with no
        /// modifiers.
        /// </summary>
        public static SesameKeyGesture fromString(string str)
        {
            SesameKeyGesture keyGestureSource = null;
            try
            {
                KeyGesture keyGesture = (KeyGesture)new KeyGestureValueSerializer().ConvertFromString(str, null);
                keyGestureSource = new SesameKeyGesture(keyGesture.Key, keyGesture.Modifiers);
            }
            catch
            {
                try
                {
                    keyGestureSource = new SesameKeyGesture((Key)Enum.Parse(typeof(Key), str), ModifierKeys.None);
                }
                catch
                {
                    keyGestureSource = null;
                }
            }
            return keyGestureSource;
        }

        public override bool Equals(object skg)
        {
            // The exact type check means an instance of a subclass never equals a
            // SesameKeyGesture.
            if (skg == null || skg.GetType() != typeof(SesameKeyGesture))
                return false;
            else
                return (this.Key == ((SesameKeyGesture)skg).Key && this.Modifiers == ((SesameKeyGesture)skg).Modifiers);
        }
        public static bool operator ==(SesameKeyGesture skg1, SesameKeyGesture skg2)
        {
            // Two nulls are equal, and a null left side never calls Equals on null.
            if (ReferenceEquals(skg1, null))
                return ReferenceEquals(skg2, null);
            return skg1.Equals(skg2);
        }
        public static bool operator !=(SesameKeyGesture skg1, SesameKeyGesture skg2)
        {

            return !(skg1 == skg2);
        }

        public override int GetHashCode()
        {
          unchecked // Overflow is fine, just wrap
          {
            int hash = 34518437;
            
            // Inside unchecked the multiply wraps instead of throwing.
            hash = hash * -1521134295 + this.Key.GetHashCode();
            // The enum hash is its underlying value, so Control (2) adds 2000. Equal Key and
            // Modifiers always give equal hashes, as Equals requires.
            hash = hash + this.Modifiers.GetHashCode() * 1000;
            return hash;
          }
        }
    }
}
