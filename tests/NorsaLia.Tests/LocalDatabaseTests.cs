/*
 * Tests LocalDatabase directly on a new file: two Products that share one Language are stored with
 * UpdateCalendarsWithChildrenAsync, then one is read back by id. The store call is awaited twice
 * because its result is itself an awaitable task. Both must finish before the read.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NorsaLia.Models;
using NorsaLia.Services;
using Xunit;

namespace NorsaLia.Tests
{
    public class LocalDatabaseTests
    {
        [Fact]
        public async Task StoresCalendarsWithTheirLanguageAndReadsOneBack()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var database = new LocalDatabase(Path.Combine(folder, "LocalDatabase.db3"));
            var english = new Language { id = 7, code = "en-GB", name = "English" };

            await await database.UpdateCalendarsWithChildrenAsync(new[]
            {
                new Product { id = 3, title = "Daily Light", lang = english },
                new Product { id = 4, title = "Morning Word", lang = english },
            });

            var calendar = await database.GetCalendarAsync(4);
            Assert.Equal("Morning Word", calendar.title);
            // lang_id comes from the child Language, and lang is loaded again with its name.
            Assert.Equal(7, calendar.lang_id);
            Assert.Equal("English", calendar.lang.name);
            // An id that was never stored gives null rather than an exception.
            Assert.Null(await database.GetCalendarAsync(99));
        }
    }
}
