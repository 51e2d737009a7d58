/*
 * Initialises the SQLite store from a fixed file path, then blocks until a line is read from the
 * console.
 */
using System;
using System.Collections.Concurrent;
using MirPlugin.Common;
using MirPlugin.Data;
using MirPlugin.Event.UserAttributeCache;
using MirPlugin.Event;

namespace MirPlugin
{
    public class Program
    {
        static void Main()
        {
            
            SqlFactory.SqliteInit(@"H:\sqliteDB\db.sql3");

            Console.ReadLine();
        }

        
    }
}
