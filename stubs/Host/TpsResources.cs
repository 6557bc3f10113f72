// Stand-in for the pendant framework's resource manager (Tps.Resources): texts from the embedded key/text file
// "TpsTexts.txt" of whichever loaded assembly holds it, and blank placeholder images drawn in code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>Looks up the pendant's texts by key and its images by file name.</summary>
    public class TpsResourceManager
    {
        private const string TextsResource = "TpsTexts.txt";

        private static readonly object _sync = new object();
        private static Dictionary<string, string> _texts;
        private static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The text for the key, or the key itself when no text is known.</summary>
        public string GetString(string key)
        {
            Dictionary<string, string> texts = Texts();
            string text;
            if (key != null && texts != null && texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        /// <summary>
        /// A blank placeholder for an image file name (.png, .gif, .bmp or .jpg), or null for any other name. Each call
        /// returns a copy of the cached placeholder, so a caller may dispose what it gets.
        /// </summary>
        public Image GetImage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string extension = Path.GetExtension(name).ToLowerInvariant();
            if (extension != ".png" && extension != ".gif" && extension != ".bmp" && extension != ".jpg")
            {
                return null;
            }
            lock (_sync)
            {
                Bitmap image;
                if (!_images.TryGetValue(name, out image))
                {
                    image = Placeholder(name.ToLowerInvariant());
                    _images.Add(name, image);
                }
                return new Bitmap(image);
            }
        }

        /// <summary>The texts, read once from the first loaded assembly that embeds them; null while none does.</summary>
        private static Dictionary<string, string> Texts()
        {
            lock (_sync)
            {
                if (_texts == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.IsDynamic)
                        {
                            continue;
                        }
                        using (Stream stream = assembly.GetManifestResourceStream(TextsResource))
                        {
                            if (stream != null)
                            {
                                _texts = Parse(new StreamReader(stream, Encoding.UTF8));
                                break;
                            }
                        }
                    }
                }
                return _texts;
            }
        }

        /// <summary>Lines "KEY=text"; "\n" in a text is a new line; blank lines and lines starting with # are skipped.</summary>
        private static Dictionary<string, string> Parse(TextReader reader)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int equals = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || equals <= 0)
                {
                    continue;
                }
                texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Replace("\\n", "\n");
            }
            return texts;
        }

        /// <summary>A plain image sized and coloured after the kind of picture the name stands for.</summary>
        private static Bitmap Placeholder(string name)
        {
            Size size = new Size(32, 32);
            Color colour = Color.LightGray;
            if (name.StartsWith("tpsstatusbar"))
            {
                size = new Size(640, 42);
                colour = name.Contains("blink") ? Color.Orange : name.Contains("sel") ? Color.SteelBlue : Color.LightSteelBlue;
            }
            else if (name.Contains("scroll"))
            {
                size = new Size(20, 40);
                colour = Color.Magenta;
            }
            else if (name.EndsWith("16.png"))
            {
                size = new Size(16, 16);
            }
            else if (name.StartsWith("tpu-robot") || name.StartsWith("tpu-ext"))
            {
                // A unit icon fits inside its 15 pixel jog frame; the strip sets them 17 pixels apart.
                size = new Size(14, 14);
            }
            else if (name == "tpu-expand.png" || name == "tpu-collapse.png")
            {
                // The tree list's plus/minus sign, drawn in front of a row's text.
                size = new Size(12, 12);
                colour = name == "tpu-expand.png" ? Color.SeaGreen : Color.DarkOrange;
            }
            if (name.Contains("error"))
            {
                colour = Color.Red;
            }
            else if (name.Contains("waring") || name.Contains("warning"))
            {
                colour = Color.Gold;
            }
            else if (name.Contains("information"))
            {
                colour = Color.RoyalBlue;
            }
            else if (name.StartsWith("tpu-robot") || name.StartsWith("tpu-ext"))
            {
                colour = name.Contains("inactive") ? Color.Gray : Color.LimeGreen;
            }
            Bitmap image = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(colour);
            }
            return image;
        }
    }
}
