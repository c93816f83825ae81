/*
 * Platform contract for scheduling local notifications by id and fire time, clearing them all, and
 * asking for permission.
 */
using System;

namespace NorsaLia.Services
{
    public interface ILocalNotification
    {
        void Show(string title, string body, string subtitle, DateTime fireDate, int id);
        void DeleteAll();
        void AskForPermission();
    }
}
