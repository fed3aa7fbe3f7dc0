/*
 * Appends styled runs to a TextBlock from any thread by sending each Add to the application
 * dispatcher with the synchronous Invoke, so the caller waits until the UI thread has added the
 * run. The two-argument methods only display text. The five-argument methods first pass the text
 * to a private file writer, then return early if show is false, so text can be logged without
 * being shown. The null TextBlock check sits inside the dispatched delegate, so file logging still
 * happens and only the display step is skipped.
 */
using System;
using System.Windows;
using System.IO;

namespace Tools
{
    public class Utility_TextBlockInline
    {
        /// <summary>
        /// Inlines.Add with a string adds a plain run that takes the TextBlock's own font and
        /// colour.
        /// </summary>
        static public void TbkInlinesAdd_Normal(string log, System.Windows.Controls.TextBlock tbk)
        {
            // The delegate runs on the UI thread. When the caller is already that thread, Invoke
            // runs it directly.
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(log);
            });
        }

        /// <summary>
        /// The adders for Bold, Italic, Blue and Underline differ from this one only in the single
        /// property set on the Run.
        /// </summary>
        static public void TbkInlinesAdd_Bold(string log, System.Windows.Controls.TextBlock tbk)
        {
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { FontWeight = FontWeights.Bold });
            });
        }

        static public void TbkInlinesAdd_Italic(string log, System.Windows.Controls.TextBlock tbk)
        {
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { FontStyle = FontStyles.Italic });
            });
        }
        static public void TbkInlinesAdd_Blue(string log, System.Windows.Controls.TextBlock tbk)
        {
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Blue });
            });
        }

        static public void TbkInlinesAdd_Underline(string log, System.Windows.Controls.TextBlock tbk)
        {
            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { TextDecorations = TextDecorations.Underline });
            });
        }

        /// <summary>
        /// Unlike the two-argument overload, this one writes to the detail file first. show decides
        /// only whether the text reaches the screen. The text is added as given, so callers supply
        /// their own line breaks.
        /// </summary>
        static public void TbkInlinesAdd_Normal(String log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(log);
            });
        }

        /// <summary>
        /// Holds IPMIAdmin.Window_Main.mFileIOLock, which Utility_General also takes, so a line
        /// from either class is written whole. A failed append is printed and retried once with a
        /// [retry log] prefix. A second failure is printed and dropped, so callers never see file
        /// errors.
        /// </summary>
        private static void LogToFile(string log, System.Windows.Controls.TextBlock tbk, bool shouldLogDetail, string detailLogFileName)
        {
            lock (IPMIAdmin.Window_Main.mFileIOLock)
            {
                try
                {
                    // This check runs before EndsWith, so a null log with logging off returns
                    // without error. With logging on, both attempts throw on a null log and are
                    // printed.
                    if (shouldLogDetail && detailLogFileName != "")
                    {
                        if (log.EndsWith("\n"))
                        {
                            // Example: "ok\n" is stored as "ok" plus CRLF, and "ok" gets the same
                            // ending from the else branch.
                            System.IO.File.AppendAllText(detailLogFileName, log.Substring(0, log.Length - 1) + System.Environment.NewLine);
                        }
                        else
                        {
                            System.IO.File.AppendAllText(detailLogFileName, log + System.Environment.NewLine);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);

                    try
                    {
                        if (shouldLogDetail && detailLogFileName != "")
                        {
                            if (log.EndsWith("\n"))
                            {
                                System.IO.File.AppendAllText(detailLogFileName, "[retry log]" + log.Substring(0, log.Length - 1) + System.Environment.NewLine);
                            }
                            else
                            {
                                System.IO.File.AppendAllText(detailLogFileName, "[retry log]" + log + System.Environment.NewLine);
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Console.WriteLine(e2);
                    }


                }
            }
        }

        /// <summary>
        /// Applies both brushes, as given, to one Run, so callers can use colours the named methods
        /// do not cover.
        /// </summary>
        static public void TbkInlinesAdd_Custom(String log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName, System.Windows.Media.Brush foreBrush, System.Windows.Media.Brush backBrush)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = foreBrush, Background = backBrush });
            });
        }



        /// <summary>
        /// The colour adders below all follow the same order: log to file, stop if show is false,
        /// then add a Run with a fixed foreground brush on the UI thread.
        /// </summary>
        static public void TbkInlinesAdd_Red(string log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {


                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Red });

            });



        }
        static public void TbkInlinesAdd_Purple(String log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {

                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Purple });
            });
        }
        static public void TbkInlinesAdd_OrangeRed(string log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {

                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.OrangeRed });
            });
        }

        static public void TbkInlinesAdd_Green(string log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;

            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Green });
            });
        }



        static public void TbkInlinesAdd_Blue(string log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;

            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Blue });
            });
        }

        /// <summary>
        /// Sets a yellow foreground, not a background.
        /// </summary>
        static public void TbkInlinesAdd_Highlight(string log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;

            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;




                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.Yellow });
            });

        }

        /// <summary>
        /// Shows command text in light blue.
        /// </summary>
        static public void TbkInlinesAdd_Command(String log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {
            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;

            Application.Current.Dispatcher.Invoke(delegate ()
            {
                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.LightBlue });
            });
        }

        /// <summary>
        /// Sets a white foreground, unlike TbkInlinesAdd_Normal, which inherits the TextBlock
        /// colour.
        /// </summary>
        static public void TbkInlinesAdd_Default(String log, System.Windows.Controls.TextBlock tbk, bool show, bool shouldLogDetail, string detailLogFileName)
        {

            LogToFile(log, tbk, shouldLogDetail, detailLogFileName);
            if (show == false)
                return;


            Application.Current.Dispatcher.Invoke(delegate ()
            {


                if (tbk == null)
                    return;

                tbk.Inlines.Add(new System.Windows.Documents.Run(log) { Foreground = System.Windows.Media.Brushes.White });

            });


        }

    }


}
