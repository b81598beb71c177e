/*
 * Creates and deletes directories behind one process-wide lock, so these operations never overlap
 * between threads. For UNC paths flagged as network folders, it polls Exists after the call until
 * the change shows. Creation is also retried when a specific HResult occurs. Other paths get a
 * single call.
 */
using System;
using System.IO;
using System.Threading;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
   
  
public  class IOHelper
    {
        /// <summary>
        /// Shared by CreateDirectory and DeleteDirectory; the sleeps below happen while it is held,
        /// so a slow delete can block every other caller for about a minute.
        /// </summary>
        private static readonly object iolock = new object();

        public static bool DirExists(string path)
        {
            return new ZlpDirectoryInfo(path).Exists;
        }

        public static bool DirExists(ZlpDirectoryInfo dir)
        {
            return dir.Exists;
        }



        /// <summary>
        /// creates dir for the given path.
        /// </summary>
        /// <param name="directory"></param>
        public static void CreateDirectory(ZlpDirectoryInfo directory, bool isNetworkFolder)
        {
            lock (iolock)
            {
                // Only paths starting with two backslashes take this branch; a mapped drive letter
                // with isNetworkFolder true takes the single-call path.
                if (isNetworkFolder && directory.ToString().StartsWith("\\\\"))
                {
                    // j only advances in the catch, so this allows three attempts that fail with
                    // the checked HResult, 5 seconds apart; a success returns at once.
                    for (int j = 0; j < 3;)
                    {
                        try
                        {
                            directory.Create();
                            int i = 0;
                            // Polls for about three seconds: after the third one-second sleep, a
                            // DirectoryNotFoundException is thrown into the catch below.
                            while (!directory.Exists)
                            {
                                Thread.Sleep(1000);

                                i += 1;

                                if (i >= 3)
                                {
                                    throw new DirectoryNotFoundException();
                                }
                            }
                            return;
                        }
                        catch (Exception e)
                        {
                            // Any other HResult is rethrown at once with no further attempts.
                            if (e.HResult == -2147467259)
                            {
                                ++j;
                                Thread.Sleep(5000);
                            }
                            else
                            {
                                throw;
                            }


                        }
                    }
                    // Reached only after three matching failures.
                    throw new DirectoryNotFoundException();
                }
                else
                {
                    try
                    {
                        directory.Create();
                        return;
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }

            }
        }
        public static void DeleteDirectory(ZlpDirectoryInfo directory, bool isNetworkFolder)
        {
            lock (iolock)
            {
                if (isNetworkFolder && directory.ToString().StartsWith("\\\\"))
                {
                    try
                    {

                        directory.Delete(true);
                        int i = 0;
                        // Waits through up to 60 one-second polls for the recursive delete to
                        // show; after that, a plain Exception is thrown.
                        while (directory.Exists)
                        {
                            Thread.Sleep(1000);

                            i += 1;

                            if (i >= 60)
                                throw new Exception("Directory Could not be deleted");
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }
                else
                {
                    try
                    {
                        directory.Delete(true);
                        return;
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
