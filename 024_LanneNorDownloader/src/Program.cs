/*
 * Queues two downloads of the same address into one folder under different part-file names, starts
 * the manager, and polls its state each second until it ends, then stops it.
 */
using DraneRia.Core;
using DraneRia.Data;
using System;
using System.Threading;

namespace LanneNor.Downloader 
{
    class Program
    {
        static void Main(string[] args)
        {
            var item2 = new DownloadItem(new DownloadItemData(new Uri(@"http://downloads.example/ysd.exe"), @"c:\temp2\", "Test2.part", true));
            var item = new DownloadItem(new DownloadItemData(new Uri(@"http://downloads.example/ysd.exe"), @"c:\temp2\", "Test1.part", true));
            var manager = new DownloadManager();
            manager.DownloadItems.Add(item);
            manager.DownloadItems.Add(item2);
            manager.DownloadAsync();
            
            // Any state other than these three keeps the thread sleeping in one-second steps.
            while (manager.State.State != DownloadState.Finished &&
                   manager.State.State != DownloadState.Error &&
                   manager.State.State != DownloadState.NotFound)
                Thread.Sleep(1000);
            manager.StopAndWait(100);
        }
    }
}
