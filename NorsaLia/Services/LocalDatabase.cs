/*
 * A local SQLite store for calendars (Product rows with their child objects), their days and the
 * user's notes on days. Dates are kept as text and matched with the invariant "yyyy-MM-dd" form,
 * either by substring or by text order. Multi-row day writes run in one transaction each.
 */
using System;
using SQLite;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLia.Models;
using System.Linq;
using NorsaLia.Helpers;
using System.Globalization;
using SQLiteNetExtensionsAsync.Extensions;

namespace NorsaLia.Services
{
    public class LocalDatabase
    {
        readonly SQLiteAsyncConnection database;

        /// <summary>
        /// The four tables are created or brought up to date synchronously, so the store is ready
        /// once the constructor returns.
        /// </summary>
        public LocalDatabase(string dbPath)
        {
            this.database = new SQLiteAsyncConnection(dbPath);
            this.database.CreateTableAsync<Language>().Wait();
            this.database.CreateTableAsync<Product>().Wait();
            this.database.CreateTableAsync<CalendarDay>().Wait();
            this.database.CreateTableAsync<CalendarDayNote>().Wait();
        }

        //Product
        public Task<List<Product>> GetCalendarsWithChildrenAsync() => database.GetAllWithChildrenAsync<Product>();
        /// <summary>
        /// Returns null instead of throwing when the lookup fails, for example when no product has
        /// this id.
        /// </summary>
        public async Task<Product> GetCalendarAsync(int product_id)
        {
            try
            {
                return await this.database.GetWithChildrenAsync<Product>(product_id);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Before replacing products and their children, each incoming product takes
        /// LastLocalCalendarUpdate from the stored product with the same id, so a refresh does not
        /// reset it. Incoming products with no stored match keep their own value.
        /// </summary>
        public async Task<Task> UpdateCalendarsWithChildrenAsync(IEnumerable<Product> items)
        {
            var previousItems = await GetCalendarsWithChildrenAsync();

            foreach (Product newItem in items)
            {
                var previousItem = previousItems.Find(item => item.id == newItem.id);
                if(previousItem != null)
                {
                    newItem.LastLocalCalendarUpdate = previousItem.LastLocalCalendarUpdate;
                }
            }

            return this.database.InsertOrReplaceAllWithChildrenAsync(items, true);
        }
        public Task UpdateCalendarWithChildrenAsync(Product item) => this.database.InsertOrReplaceWithChildrenAsync(item, true);

        //CalendarDay
        public Task<CalendarDay> CountCalendarDaysAsync(int product_id) => this.database.Table<CalendarDay>().Where(i => i.product_id == product_id).FirstOrDefaultAsync();
        public Task<int> CountAllCalendarDaysAsync() => this.database.Table<CalendarDay>().CountAsync();
        /// <summary>
        /// Every day is written inside one transaction, so the rows are committed together.
        /// </summary>
        public async Task InsertOrReplaceAllCalendarDays(IEnumerable<CalendarDay> items)
        {
            await this.database.RunInTransactionAsync((SQLiteConnection tran) =>
            {
                foreach (var obj in items)
                {
                    tran.InsertOrReplace(obj);
                }
            });
        }
        public async Task DeleteAllCalendarDaysAsync(int product_id)
        {
            await this.database.RunInTransactionAsync((SQLiteConnection tran) =>
            {
                tran.Query<CalendarDay>("DELETE FROM CalendarDay WHERE product_id = ?", product_id);
            });
        }
        /// <summary>
        /// Rows of this product dated on or after the last item's date are deleted, then all items
        /// are inserted or replaced, in one transaction. Because the dates are "yyyy-MM-dd" text,
        /// the text comparison follows calendar order. An empty sequence makes Last() throw before
        /// anything is deleted.
        /// </summary>
        public async Task UpdateNewCalendarDays(IEnumerable<CalendarDay> orderedItems, int product_id)
        {
            String firstDay = orderedItems.Last().date;
            await this.database.RunInTransactionAsync((SQLiteConnection tran) =>
            {
                tran.Query<CalendarDay>("DELETE FROM CalendarDay WHERE product_id = ? AND date >= ?", product_id, firstDay);
                tran.InsertAll(orderedItems, "OR REPLACE", true);
            });
        }
        public Task<List<CalendarDay>> GetAllCalendarDaysAsync(int product_id) => this.database.Table<CalendarDay>().Where(i => i.product_id == product_id).ToListAsync();
        /// <summary>
        /// The match uses Contains, so a stored date that starts with the day and goes on with a
        /// time still matches. The note is only attached when withNote is set and a day was found.
        /// </summary>
        public async Task<CalendarDay> GetCalendarDayAsync(int product_id, DateTime date, bool withNote = false)
        {
            string dateString = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            var calendarDay = await this.database.Table<CalendarDay>().Where(i => i.product_id == product_id && i.date.Contains(dateString)).FirstOrDefaultAsync();
            if (withNote && calendarDay != null)
            {
                var calendarDayNote = await this.database.Table<CalendarDayNote>().Where(i => i.product_id == product_id && i.date.Contains(dateString)).FirstOrDefaultAsync();
                calendarDay.note = calendarDayNote;
            }

            return calendarDay;
        }
        public async Task<bool> FoundCalendarDay(int product_id) => (await this.database.Table<CalendarDay>().Where(i => i.product_id == product_id).FirstOrDefaultAsync() != null);
        /// <summary>
        /// Orders the dates as text, which works because of the "yyyy-MM-dd" form. Returns a
        /// two-item array of earliest and latest day, or null when the product has no days.
        /// </summary>
        public async Task<CalendarDay[]> GetFirstAndLastDay(int product_id)
        {
            CalendarDay firstDay = await this.database.Table<CalendarDay>().Where(i => i.product_id == product_id).OrderBy(i => i.date).Take(1).FirstOrDefaultAsync();
            CalendarDay lastDay = await this.database.Table<CalendarDay>().Where(i => i.product_id == product_id).OrderByDescending(i => i.date).Take(1).FirstOrDefaultAsync();

            if (firstDay != null && lastDay != null)
            {
                return new CalendarDay[] { firstDay, lastDay };
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Substring match on title or text across all products, returning at most limit rows.
        /// </summary>
        public Task<List<CalendarDay>> SearchCalendarDays(string search, int limit) => this.database.Table<CalendarDay>().Where(i => i.title.Contains(search) || i.text.Contains(search)).Take(limit).ToListAsync();

        //CalendarDayNote
        public Task<List<CalendarDayNote>> GetAllCalendarDayNotesAsync() => this.database.Table<CalendarDayNote>().OrderByDescending(i => i.createdAt).ToListAsync();
        public Task<CalendarDayNote> GetCalendarDayNoteAsync(int product_id, DateTime date)
        {
            string dateString = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return this.database.Table<CalendarDayNote>().Where(i => i.product_id == product_id && i.date.Contains(dateString)).FirstOrDefaultAsync();
        }
        public Task<int> InsertOrReplaceCalendarDayNoteAsync(CalendarDayNote calendarDayNote) => this.database.InsertAsync(calendarDayNote);
        public Task DeleteCalendarDayNoteAsync(CalendarDayNote calendarDayNote) => SQLiteNetExtensionsAsync.Extensions.WriteOperations.DeleteAsync(this.database, calendarDayNote);

    }
}
