// Stand-in for the WUL skin engine (WUL.Engine.SkinEngine): skin images are PNG files named after the skin item in the skin folder.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WUL.Ctrls;

namespace WUL.Engine
{
    public static class SkinEngine
    {
        public static string SkinPath { get; set; }

        /// <summary>Selects the skin folder Skin/NAME beside the program and loads it.</summary>
        public static void ChangeSkin(string skinName)
        {
            SkinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin", skinName);
            LoadAllSkin();
        }

        public static void LoadAllSkin()
        {
            System.Diagnostics.Trace.WriteLine("Skin: " + SkinPath + (Directory.Exists(SkinPath) ? "" : " (missing)"));
        }

        /// <summary>The image SKINPATH/NAME.png, or null when there is none.</summary>
        public static Image GetImage(string name)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(SkinPath))
            {
                return null;
            }
            string file = Path.Combine(SkinPath, name + ".png");
            return File.Exists(file) ? Image.FromFile(file) : null;
        }

        internal static void Apply(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is GImage image)
                {
                    image.SkinName = image.SkinName;
                }
                else if (control is GButton button)
                {
                    button.BackgroundSkin = button.BackgroundSkin;
                }
                Apply(control);
            }
        }
    }
}
