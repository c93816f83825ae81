/*
 * Contract for fetching up to a limit of calendar days for one product, and the list of calendars,
 * from the online store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLia.Models;

namespace NorsaLia.Services
{
    public interface IOnlineStore
    {
        Task<IEnumerable<CalendarDay>> GetCalendarDaysAsync(int product_id, int limit);
        Task<IEnumerable<Product>> GetCalendarsAsync();
    }
}
