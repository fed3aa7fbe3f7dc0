/*
 * Static helpers for timestamps, array joining, hex dumps, message boxes and logging. Stamped log
 * lines go to the console and, when enabled, to a detail file through a private writer. That
 * writer holds IPMIAdmin.Window_Main.mFileIOLock, the same lock Utility_TextBlockInline takes, so
 * a line from either class is written whole. SaveLog and SaveLogWithTime append to a
 * folder-plus-name path without taking that lock.
 */
using System;
using System.Windows;
using System.IO;
using System.Text;

namespace Tools
{
    public class Utility_General
    {
        /// <summary>
        /// Appends only when shouldLogDetail is true and the name is not empty. One trailing \n is
        /// replaced by Environment.NewLine, so "done\n" is stored as "done" plus CRLF rather than
        /// leaving a blank line. A failed append is printed to the console and retried once with a
        /// [retry log] prefix. A second failure is only printed, so no file error reaches the
        /// caller.
        /// </summary>
        private static void LogToFile(string log, bool shouldLogDetail, string detailLogFileName)
        {
            lock (IPMIAdmin.Window_Main.mFileIOLock)
            {
                try
                {
                    if (shouldLogDetail && detailLogFileName != "")
                    {
                        if (log.EndsWith("\n"))
                        {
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

        public static Int64 GetTimestampMilliseconds()
        {
            // Milliseconds since 1970-01-01, measured from UtcNow and truncated by the cast.
            return (Int64)((System.DateTime.UtcNow -  new System.DateTime(1970, 1, 1)).TotalMilliseconds);
        }
        public static String GetTime_P()
        {
            // Local time with no year, used as the stamp in SaveLogWithTime.
            return System.DateTime.Now.ToString("MM_dd_HH_mm_ss.fff");
        }

        public static T[] Combine<T>(T[] first, T[] second)
        {
            // The result holds first and then second, so {1,2} and {3} give {1,2,3}. A null
            // argument throws.
            T[] ret = new T[first.Length + second.Length];
            Array.Copy(first, 0, ret, 0, first.Length);
            Array.Copy(second, 0, ret, first.Length, second.Length);
         return ret;
         }

        public static void LogLineWithTime(string logString)
        {
            // Only placeholders 2 and 1 appear in the format, so the line reads timestamp, bar,
            // message.
            Console.WriteLine("{2} | {1}", DateTime.Now, logString, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));
        }


        public static void LogLineWithTime(bool shouldLogDetail, string detailLogFileName, string logString)
        {
            // The same stamped line goes to the console and, when enabled, to the detail file.
            string log = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " | " + logString;
            Console.WriteLine(log);
            LogToFile(log, shouldLogDetail, detailLogFileName);
        }


        public static string PrintByteArray(byte[] byteArray, string seperator, int bytePerLine)
        {
            StringBuilder sb = new StringBuilder();
            // Writes full rows. With 5 bytes and bytePerLine 2 this loop runs twice, giving "0A 1B
            // " and "2C 3D ", each followed by a line break. bytePerLine must be positive, and
            // zero throws DivideByZeroException.
            for (int j = 0; j < (byteArray.Length / bytePerLine); j++)
            {

                for (int i = 0; i < bytePerLine; i++)
                {
                    sb.Append(String.Format("{0:X2}", byteArray[(bytePerLine * j) + i]) + seperator);
                }
                sb.AppendLine();
            }

            // Leftover bytes form a last row with no line break, so the fifth byte in the example
            // gives "4E ". Every byte is followed by the separator, including the last one. An
            // empty array yields an empty string.
            if (byteArray.Length % bytePerLine != 0)
            {
                for (int i = (byteArray.Length / bytePerLine) * bytePerLine; i < byteArray.Length; i++)
                {
                    sb.Append(String.Format("{0:X2}", byteArray[i]) + seperator);
                }
            }


            // The leading \n puts the dump on its own line below the console timestamp.
            LogLineWithTime("\n" + sb.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same text as PrintByteArray without echoing it to the console.
        /// </summary>
        public static string ByteArray2String(byte[] byteArray, string seperator, int bytePerLine)
        {
            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < (byteArray.Length / bytePerLine); j++)
            {

                for (int i = 0; i < bytePerLine; i++)
                {
                    sb.Append(String.Format("{0:X2}", byteArray[(bytePerLine * j) + i]) + seperator);
                }
                sb.AppendLine();
            }

            if (byteArray.Length % bytePerLine != 0)
            {
                for (int i = (byteArray.Length / bytePerLine) * bytePerLine; i < byteArray.Length; i++)
                {
                    sb.Append(String.Format("{0:X2}", byteArray[i]) + seperator);
                }
            }


            return sb.ToString();
        }

        public static void MessageWithTitle(string messageBoxText, string caption)
        {
            MessageBox.Show(messageBoxText, caption);
        }


        

        static public void SaveLog(string workingFolder, string logFileName, string logStr)
        {
            // Joins folder and name with a backslash. AppendAllText creates a missing file, but a
            // missing folder throws.
            File.AppendAllText(workingFolder + "\\" + logFileName, logStr + Environment.NewLine);
        }
        static public void SaveLogWithTime(string workingFolder, string logFileName, string logStr)
        {
            // Each line reads |stamp|message, with the stamp taken from GetTime_P.
            File.AppendAllText(workingFolder + "\\" + logFileName, "|" + GetTime_P()  + "|" + logStr + Environment.NewLine);
        }


    }


}
