// Stand-in for the update's HBModManagerInstaller.exe: it says that it started, on the console and in
// HBModManagerInstaller.log in the folder it was started from, and ends.
using System;
using System.IO;

class Program
{
    static void Main()
    {
        const string started = "HBModManagerInstaller stand-in started";
        Console.WriteLine(started);
        File.WriteAllText("HBModManagerInstaller.log", started);
    }
}
