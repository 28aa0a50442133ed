/*
 * Connects the fastener library to SolidWorks as a COM add-in. The registration functions write
 * the registry keys that let SolidWorks list and auto-load this class. ConnectToSW stores the
 * application object, builds the task pane with icons drawn to a local cache, and hosts a
 * LibraryPanel window inside it. DisconnectFromSW tears these down again and clears the shared
 * app, pane and panel fields, which hold values only between the two calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace SWFastenersAddin
{
    /// <summary>
    /// The Guid here becomes t.GUID in the registration functions, so it also names the registry
    /// keys under which SolidWorks finds this add-in.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A3F2C1E-8B4D-4E2A-9C57-2D1F0B7A5E91")]
    [ProgId("SWFasteners.Addin")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class AddinMain : ISwAddin
    {
        private const string Title = "Boltr";
        private const string Description =
            "Fastener library: search, filter, group by size or material, drag and drop into assemblies.";

        private ISldWorks app;
        private ITaskpaneView pane;
        private LibraryPanel panel;

        public bool ConnectToSW(object thisSw, int cookie)
        {
            try
            {
                app = (ISldWorks)thisSw;
                // Tells SolidWorks that this instance receives its callbacks under the cookie it
                // passed in.
                app.SetAddinCallbackInfo2(0, this, cookie);
                string dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string[] icons = MakeIcons();
                pane = app.CreateTaskpaneView3(icons, Title);
                panel = new LibraryPanel(app, dllDir);
                // The panel's native window handle is passed as a 64-bit integer so SolidWorks can
                // embed it in the pane.
                pane.DisplayWindowFromHandlex64(panel.Handle.ToInt64());
                return true;
            }
            catch (Exception ex)
            {
                // Any setup failure is written to a text file in the temp folder and reported by
                // returning false; a failure to write that file is swallowed so false is still
                // returned.
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(),
                        "SWFastenersAddin-error.txt"), ex.ToString());
                }
                catch { }
                return false;
            }
        }

        public bool DisconnectFromSW()
        {
            // Errors from DeleteView are ignored so the panel is still disposed and the fields
            // cleared.
            try { if (pane != null) pane.DeleteView(); } catch { }
            if (panel != null) panel.Dispose();
            panel = null;
            pane = null;
            app = null;
            // After the references are cleared, a full collection and a wait for finalizers let
            // those objects be finalized before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return true;
        }

        /// <summary>Blue hexagon outline (bolt head) with a filled centre dot, for the task pane icon.</summary>
        private static string[] MakeIcons()
        {
            // Icons are cached per user and reused when present, so a change to the drawing below
            // only appears once the old tab*.png files are removed.
            string dir = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "SWFasteners", "icons");
            Directory.CreateDirectory(dir);
            int[] sizes = { 20, 32, 40, 64, 96, 128 };
            string[] paths = new string[sizes.Length];
            for (int i = 0; i < sizes.Length; i++)
            {
                paths[i] = Path.Combine(dir, "tab" + sizes[i] + ".png");
                if (File.Exists(paths[i]))
                    continue;
                using (var bmp = new Bitmap(sizes[i], sizes[i], PixelFormat.Format32bppArgb))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    float s = sizes[i];
                    float c = s / 2f;
                    // For s = 32: centre 16, hexagon radius 13.44, pen width 32/11 ≈ 2.9, and the
                    // dot is 8.96 px across, centred by offsetting 0.14·s from the centre.
                    float r = s * 0.42f;
                    var pts = new PointF[6];
                    for (int k = 0; k < 6; k++)
                    {
                        double a = Math.PI / 3 * k + Math.PI / 6;
                        pts[k] = new PointF(c + (float)(Math.Cos(a) * r),
                                            c + (float)(Math.Sin(a) * r));
                    }
                    using (var pen = new Pen(Color.FromArgb(37, 99, 184),
                        Math.Max(1.6f, s / 11f))
                        { LineJoin = System.Drawing.Drawing2D.LineJoin.Round })
                        g.DrawPolygon(pen, pts);
                    using (var dot = new SolidBrush(Color.FromArgb(37, 99, 184)))
                        g.FillEllipse(dot, c - s * 0.14f, c - s * 0.14f, s * 0.28f, s * 0.28f);
                    bmp.Save(paths[i], ImageFormat.Png);
                }
            }
            return paths;
        }

        /// <summary>
        /// The HKLM key lists the add-in with its description and title, and the HKCU AddInsStartup
        /// key with default value 1 asks SolidWorks to load it on startup; both use the uppercased
        /// GUID in braces.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            RegistryKey hklm = Registry.LocalMachine.CreateSubKey(
                @"SOFTWARE\SolidWorks\Addins\{" + t.GUID.ToString().ToUpperInvariant() + "}");
            hklm.SetValue(null, 1, RegistryValueKind.DWord);
            hklm.SetValue("Description", Description);
            hklm.SetValue("Title", Title);
            hklm.Close();
            RegistryKey cu = Registry.CurrentUser.CreateSubKey(
                @"Software\SolidWorks\AddInsStartup\{" + t.GUID.ToString().ToUpperInvariant() + "}");
            cu.SetValue(null, 1, RegistryValueKind.DWord);
            cu.Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            // False means a missing key is not an error; other failures are swallowed so the
            // second key is still tried.
            try { Registry.LocalMachine.DeleteSubKey(
                  @"SOFTWARE\SolidWorks\Addins\{" + t.GUID.ToString().ToUpperInvariant() + "}", false); } catch { }
            try { Registry.CurrentUser.DeleteSubKey(
                  @"Software\SolidWorks\AddInsStartup\{" + t.GUID.ToString().ToUpperInvariant() + "}", false); } catch { }
        }
    }
}
