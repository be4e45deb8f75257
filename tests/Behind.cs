using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TaldaRix;
using TalraBex;

namespace Tests
{
    /// <summary>
    /// Reaches Puma behind its evaluation check, which passes only under a debugger: Puma's own
    /// clsOcrPuma (its field ocrPuma) started as Puma.Init starts it, and Puma's own RecognizeEx.
    /// </summary>
    static class Behind
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static Behind()
        {
            // the part that installing the engine plays on Windows
            TIGER.RecognitionEngine.Register();
        }

        public static clsOcrPuma OcrPuma(Puma puma)
        {
            return (clsOcrPuma)typeof(Puma).GetField("ocrPuma", Private).GetValue(puma);
        }

        /// <summary>What Puma.Init does once its check passes.</summary>
        public static Puma Start(Puma.ProgressStepPtr progress = null)
        {
            Puma puma = new Puma();
            typeof(Puma).GetField("ProgressStepSub", Private).SetValue(puma, progress);
            MethodInfo step = typeof(Puma).GetMethod("ProgressStep", Private);
            if (!OcrPuma(puma).Init((clsOcrPuma.ProgressStepPtr)Delegate.CreateDelegate(typeof(clsOcrPuma.ProgressStepPtr), puma, step)))
            {
                throw new InvalidOperationException("the engine did not start");
            }
            return puma;
        }

        public static string Recognize(Puma puma, Bitmap bmp, Rectangle rect = new Rectangle())
        {
            return (string)typeof(Puma).GetMethod("RecognizeEx", Private).Invoke(puma, new object[] { bmp, rect });
        }

        /// <summary>A white page with the lines drawn in black, one every 100 pixels; an empty line leaves a gap.</summary>
        public static Bitmap Page(params string[] lines)
        {
            Bitmap bmp = new Bitmap(1000, 120 + 100 * lines.Length);
            // Windows gives a new bitmap the screen's 96 DPI, Mono gives it none
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font("Liberation Sans", 28))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    g.DrawString(lines[i], font, Brushes.Black, 40, 40 + 100 * i);
                }
            }
            return bmp;
        }

        /// <summary>Runs the call while a Windows Forms timer closes each message box it shows; returns their captions.</summary>
        public static List<string> ClosingMessageBoxes(Action call)
        {
            List<string> captions = new List<string>();
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                call();
            }
            return captions;
        }
    }
}
