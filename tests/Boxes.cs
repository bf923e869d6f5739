using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brivatro.Tests
{
    /// <summary>
    /// Message boxes block the thread that shows them. Around a call that may show one, this closes
    /// a box still open after the given time, so a test fails instead of hanging.
    /// </summary>
    static class Boxes
    {
        /// <summary>Runs call; returns the caption of the first box it had to close, or null.</summary>
        public static string ClosedAfter(int milliseconds, Action call)
        {
            string caption = null;
            Timer timer = new Timer { Interval = milliseconds };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal)
                    {
                        caption = caption ?? form.Text;
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Dispose();
            }
            return caption;
        }
    }
}
