/*
 * Caches app data in one SQLite file through a single shared connection. It offers generic table
 * helpers and a time-limited cache for driver duty schedules. The Instance singleton opens the
 * database when it is built, and every data helper goes through that one connection. Schedules are
 * turned into JSON and stored in daily or date-range rows that expire one hour after insertion.
 * The Get methods return a cached list only while its stamp is still in the future; otherwise they
 * delete the stale rows and return an empty list.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using Plugin.Connectivity;
using Prism.Navigation;
using ObreRo.Model.Dratabex;
using ObreRo.Views;
using System.Linq;
using System.Linq.Expressions;

namespace ObreRo.Model.Database
{
    public class DbManager
    {

        /// <summary>
        /// The constructor is private, so this static field is the only instance; creating it opens
        /// the database file.
        /// </summary>
        public static readonly DbManager Instance = new DbManager();

        /// <summary>
        /// Public, so callers can query directly, bypassing the table-creation checks below.
        /// </summary>
        public readonly SQLiteConnection _connection;

        string _databasePath;
        private DbManager()
        {
            // The fixed file name in the MyDocuments folder identifies the cache; changing it
            // points the app at a new, empty database.
            _databasePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "ObreRoV1.db");

            // Ticks storage sets how every DateTime column is written and read; changing it alters
            // how existing rows are read.
            _connection = new SQLiteConnection(_databasePath, storeDateTimeAsTicks: true);

         
        }

        public bool TableExists<T>() where T : new()
        {
            var tableName = GetTableName<T>();
            var tableInfo = _connection.GetTableInfo(tableName);
            return tableInfo != null && tableInfo.Any();
        }  

        public void CreateTable<T>() where T : new()
        {
            // Drops any existing table first, so all its rows are lost; the table is rebuilt empty
            // from the current class shape.
            if (TableExists<T>())
            {
                _connection.DropTable<T>();
            }

            _connection.CreateTable<T>();
        }

        /// <summary>
        /// Unlike InsertData, this does not create a missing table first.
        /// </summary>
        public void Insert<T>(T entity)
        {
            _connection.Insert(entity);
        }

        public void Delete<T>(T entity)
        {
            // sqlite-net finds the row to delete by the entity's primary key.
            _connection.Delete(entity);
        }

        public T FirstOrDefault<T>(Expression<Func<T, bool>> predicate = null) where T : new()
        {
            // Unlike All, this does not check that the table exists. It returns default(T), null
            // for these classes, when nothing matches.
            if (predicate != null)
                return _connection.Table<T>().FirstOrDefault(predicate);

            return _connection.Table<T>().FirstOrDefault();
        }

        /// <summary>
        /// Rows matching the predicate (all rows when it is null).
        /// A missing table yields an empty list instead of an error.
        /// </summary>
        public List<T> All<T>(Expression<Func<T, bool>> predicate = null) where T : new ()
        {
            if (!TableExists<T>()) return new List<T>();
            if (predicate != null) return _connection.Table<T>().Where(predicate).ToList();
            return _connection.Table<T>().ToList();
        }

        private string GetTableName<T>() where T : new()
        {
            // Reads sqlite-net's [Table] attribute so the name checked matches the name sqlite-net
            // maps the class to.
            var tableNameAttribute = Attribute.GetCustomAttributes(typeof(T))
                .FirstOrDefault(a => a is TableAttribute);

            if (tableNameAttribute != null)
            {
                return ((TableAttribute)tableNameAttribute).Name;
            }

            // Fallback to class name if no TableAttribute is found
            return typeof(T).Name;
        }

        public void DropTable<T>() where T : new()
        {
            // Does nothing when the table is absent.
            if (TableExists<T>())
            {
                _connection.DropTable<T>();
            }
        }

        public void InsertData<T>(T entity) where T : new()
        {
            // Creates the table on first use but keeps an existing one and its rows, unlike
            // CreateTable.
            if (!TableExists<T>())
            {
                _connection.CreateTable<T>();
            }

            _connection.Insert(entity);
        }

        public void DeleteAll<T>()
        {
            _connection.DeleteAll<T>();
        }

        /// <summary>
        /// UpdateAll matches rows by primary key; entities with no matching row are not inserted,
        /// so a newly created table gets no rows.
        /// </summary>
        public void UpdateData<T>(IEnumerable<T> entity) where T : new()
        {
            if (!TableExists<T>())
            {
                _connection.CreateTable<T>();
            }

            _connection.UpdateAll(entity);
        }

        public void InsertPTDriverDailyDutyData(PTDriverDailyDutiesViewModel dailyDuty)
        {
            // Assumes the table already exists; no creation step here.
            _connection.Insert(dailyDuty);
        }

        public void InsertPTDriverMonthlyDutyData(PTDriverMonthlyDutiesViewModel dailyDuty)
        {
            _connection.Insert(dailyDuty);
        }

        public void DeletePTDriverDailyDutyData()
        {
            // Clears daily rows for every date, not only one date.
            _connection.DeleteAll<PTDriverDailyDutiesViewModel>();
        }

        public void DeletePTDriverMonthlyDutyData(List<PTDriverMonthlyDutiesViewModel> items)
        {
            foreach (var i in items)
            {
                _connection.Delete(i);
            }
        }

        /// <summary>
        /// Despite the name, this adds a new row on each call rather than replacing one. Errors are
        /// swallowed, and only the stack trace is printed.
        /// </summary>
        public void UpdatePTDriverDailyDutyData(List<ScheduleItem> data, string date)
        {
            try 
            {
                InserPTDriverDailyDutyData(data, date);
            }
            catch(Exception ex) 
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as the daily wrapper: it appends a row, and failures are only logged to the
        /// console.
        /// </summary>
        public void UpdatePTDriverMonthlyDutyData(List<ScheduleItem> data,string strtdate, string endDate)
        {
            try
            { 
            InserPTDriverMonthlyDutyData(data,strtdate, endDate);
            }
            catch(Exception ex) 
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        public void InserPTDriverMonthlyDutyData(List<ScheduleItem> data, string strtdate, string endDate)
        {
            // A null or empty list is not cached, so the next Get for that date returns an empty
            // list.
            if(data != null && data != null && data.Count>0)
            {
                var dailyDuty = new PTDriverMonthlyDutiesViewModel();
                PTDriverMonthlyDutiesViewModel userData;
                var dateTime = DateTime.Now;
                // Example: a row saved at 10:00 local time gets an 11:00 stamp; a Get at 10:59
                // returns it, and one at 11:00 finds the stamp not greater and deletes it.
                dateTime = dateTime.AddHours(1);
                dailyDuty.ExpirytimeStamp = dateTime.Ticks;
                dailyDuty.StartDateDate = strtdate;
                dailyDuty.EndDateDate = endDate;
                dailyDuty.DutyDetails = JsonConvert.SerializeObject(data);
                userData = dailyDuty;
                InsertPTDriverMonthlyDutyData(userData);
            }
        }

        public void InserPTDriverDailyDutyData(List<ScheduleItem> data, string date)
        {
            if (data != null && data != null && data.Count > 0)
            {
                var dailyDuty = new PTDriverDailyDutiesViewModel();
                PTDriverDailyDutiesViewModel userData;
                var dateTime = DateTime.Now;
                dateTime = dateTime.AddHours(1);
                dailyDuty.ExpirytimeStamp = dateTime.Ticks;
                dailyDuty.SelectedDate = date;
                dailyDuty.DutyDetails = JsonConvert.SerializeObject(data);
                userData = dailyDuty;
                InsertPTDriverDailyDutyData(userData);
            }
        }

        public List<ScheduleItem> GetPTDriverDailyDuty(string selectedDate)
        {
            var tripsResponse = new List<ScheduleItem>();
            // All returns an empty list when the table is missing, so a never-created cache reads
            // as a miss.
            var dutyResponse = Instance.All<PTDriverDailyDutiesViewModel>();
            if(dutyResponse != null && dutyResponse.Count>0)
            {
                // Every cached row is loaded and then filtered in memory by exact date string.
                var result = new List<PTDriverDailyDutiesViewModel>(dutyResponse.Where(x => x.SelectedDate == selectedDate));
                // Only the first matching row is used, so rows added later for the same date are
                // not read while it stays valid.
                if (result.Count>0 && result.FirstOrDefault().DutyDetails != null)
                {
                    if (result.FirstOrDefault().ExpirytimeStamp > DateTime.Now.Ticks)
                    {
                        tripsResponse = JsonConvert.DeserializeObject<List<ScheduleItem>>(result.FirstOrDefault().DutyDetails);
                        return tripsResponse;
                    }
                    else
                    {
                        // Clears the whole daily table, including rows for other dates that may
                        // still be valid.
                        DeletePTDriverDailyDutyData();
                    }
                }
            }
            
            return tripsResponse;
        }

        public List<ScheduleItem> GetPTDriverMonthlyDuty(string strtDate, string endDate)
        {
            var tripsResponse = new List<ScheduleItem>();
            var dutyResponse = Instance.All<PTDriverMonthlyDutiesViewModel>();
            if (dutyResponse != null && dutyResponse.Count > 0)
            {
                var result = new List<PTDriverMonthlyDutiesViewModel>(dutyResponse.Where(x => x.StartDateDate == strtDate && x.EndDateDate == endDate));
                if (result.Count > 0 && result.FirstOrDefault().DutyDetails != null)
                {
                    if (result.FirstOrDefault().ExpirytimeStamp > DateTime.Now.Ticks)
                    {
                        tripsResponse = JsonConvert.DeserializeObject<List<ScheduleItem>>(result.FirstOrDefault().DutyDetails);
                        return tripsResponse;
                    }
                    else
                    {
                        // Removes only the rows whose start and end strings both matched.
                        DeletePTDriverMonthlyDutyData(result);
                    }
                }
            }
           
            // Reached on a miss, an expired row or a null DutyDetails, and always returns an empty
            // list.
            return tripsResponse;
        }

    }
}
