/*
 * These helpers serve the Excel and Word tests: each call to TempFolder gives a new empty folder,
 * and AnswerBoxes answers the boxes that the code under test shows. Parallel runs are switched off
 * because AnswerBoxes scans the open forms of the whole process, and the tests change the current
 * directory and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Realtime.OpenXML.Toolkit.Tests
{
    static class Helpers
    {
        /// <summary>A new empty folder for a test's files.</summary>
        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs the call, answers each MessageBox it shows, and returns the boxes' texts.</summary>
        public static List<string> AnswerBoxes(Action call, DialogResult answer = DialogResult.OK)
        {
            var texts = new List<string>();
            // A Forms timer ticks only while a message loop runs, and the modal loop of a shown
            // box is such a loop.
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The box is found by its type name and its text by a private field;
                        // setting DialogResult makes MessageBox.Show return the answer.
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.DialogResult = answer;
                        box.Close();
                    }
                };
                timer.Start();
                call();
            }
            return texts;
        }
    }
}
