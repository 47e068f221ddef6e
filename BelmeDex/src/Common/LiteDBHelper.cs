using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelmeDex.Common
{
    /// <summary>
    /// The print job store: one LiteDB database, printData.db in the program folder, for the whole
    /// process. Values always go into queries as parameters.
    /// </summary>
    public static class LiteDBHelper
    {
        /// <summary>
        /// Opened on one stream per file, which LiteDB's readers and writer share. Given a file name
        /// it reads through streams of its own, and Mono keeps a write of a whole 8 KB page in the
        /// writer's buffer, where they don't see it: copying the log into the data file then failed.
        /// </summary>
        private static readonly LiteDatabase _database = new LiteDatabase(OpenFile("printData.db"), logStream: OpenFile("printData-log.db"));

        private static FileStream OpenFile(string name)
        {
            return new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Records older than this many days are removed by DeleteExpireData.
        /// </summary>
        private const int ExpireDays = 30;

        /// <summary>
        /// Held around every use of the database: the socket thread stores and updates jobs while
        /// the UI thread lists and deletes them, and LiteDB is not safe for two threads at once.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// One page of records, newest first. ydcode matches part of the waybill code, printStatus 0
        /// takes every state, and an end time given as a date alone counts its whole day.
        /// </summary>
        public static List<T> GetList<T>(string collection, string ydcode, int printStatus, string startTime, string endTime, out int dataCount, int pageSize, int pageIndex)
        {
            lock (_lock)
            {
                ILiteQueryable<T> query = _database.GetCollection<T>(collection).Query();
                if (!string.IsNullOrEmpty(ydcode))
                {
                    query = query.Where("INDEXOF($.ydCode, @0) >= 0", ydcode);
                }
                if (printStatus != (int)CommonEnums.PrintStatus.全部)
                {
                    query = query.Where("$.printStatus = @0", printStatus);
                }
                if (!string.IsNullOrEmpty(startTime))
                {
                    query = query.Where("$.createTime >= @0", DateTime.Parse(startTime));
                }
                if (!string.IsNullOrEmpty(endTime))
                {
                    DateTime end = DateTime.Parse(endTime);
                    if (!endTime.Contains(":"))
                    {
                        end = end.AddDays(1).AddTicks(-1);
                    }
                    query = query.Where("$.createTime <= @0", end);
                }
                dataCount = query.Count();
                return query.OrderByDescending("$.createTime").Skip((pageIndex - 1) * pageSize).Limit(pageSize).ToList();
            }
        }

        public static bool DeleteByIds<T>(string collection, List<string> ids)
        {
            var idArray = new BsonArray(ids.Select(id => new BsonValue(id)));
            lock (_lock)
            {
                return _database.GetCollection<T>(collection).DeleteMany(BsonExpression.Create("$._id IN @0", idArray)) > 0;
            }
        }

        public static void DeleteExpireData(string collection)
        {
            lock (_lock)
            {
                _database.GetCollection(collection).DeleteMany(BsonExpression.Create("$.createTime < @0", DateTime.Now.AddDays(-ExpireDays)));
            }
        }

        public static void Insert<T>(string collection, IEnumerable<T> items)
        {
            lock (_lock)
            {
                _database.GetCollection<T>(collection).InsertBulk(items);
            }
        }

        public static bool Update<T>(string collection, T item)
        {
            lock (_lock)
            {
                return _database.GetCollection<T>(collection).Update(item);
            }
        }
    }
}
