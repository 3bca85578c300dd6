// Stand-in for Talnoza.winAgent.exe, the agent that 002's launcher starts. The real agent can't be
// had here; this one only says that it started and from which folder.
using System;

namespace Talnoza.winAgent
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Talnoza.winAgent iniciado en " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
