// Stand-in for SQLiteNetExtensionsAsync's extensions (the library is not served here): many-to-one
// relationships read and written over sqlite-net, with only the calls NorsaLia makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// The recursive flag is ignored here: each item's many-to-one children are read one level
        /// deep. The library, with recursive set, also follows CascadeRead relationships further
        /// down.
        /// </summary>
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, bool recursive = false) where T : new()
        {
            return Relations.Run(conn, c =>
            {
                var items = c.Table<T>().ToList();
                foreach (var item in items)
                {
                    Relations.ReadChildren(c, item);
                }
                return items;
            });
        }

        /// <summary>
        /// Throws, as sqlite-net's Get does, when no row has the primary key.
        /// </summary>
        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
        {
            return Relations.Run(conn, c =>
            {
                var item = c.Get<T>(pk);
                Relations.ReadChildren(c, item);
                return item;
            });
        }
    }

    public static class WriteOperations
    {
        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return Relations.Run(conn, c =>
            {
                c.RunInTransaction(() =>
                {
                    foreach (var element in elements)
                    {
                        Relations.InsertOrReplace(c, element, recursive);
                    }
                });
                return 0;
            });
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Relations.Run(conn, c =>
            {
                c.RunInTransaction(() => Relations.InsertOrReplace(c, element, recursive));
                return 0;
            });
        }

        /// <summary>
        /// The recursive flag is ignored and only this row is deleted. The library, with recursive
        /// set, also deletes related objects marked CascadeDelete.
        /// </summary>
        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Relations.Run(conn, c => c.Delete(element));
        }
    }

    static class Relations
    {
        public static Task<T> Run<T>(SQLiteAsyncConnection conn, Func<SQLiteConnection, T> work)
        {
            return Task.Run(() =>
            {
                var c = conn.GetConnection();
                using (c.Lock())
                {
                    return work(c);
                }
            });
        }

        /// <summary>
        /// Each [ManyToOne] property with its [ForeignKey] property: the one whose ForeignType is
        /// the relationship's type.
        /// </summary>
        static IEnumerable<(PropertyInfo relation, PropertyInfo key, CascadeOperation cascade)> ManyToOne(Type type)
        {
            var properties = type.GetRuntimeProperties().ToList();
            foreach (var relation in properties)
            {
                var attribute = relation.GetCustomAttribute<ManyToOneAttribute>();
                if (attribute == null)
                    continue;
                var key = properties.First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == relation.PropertyType);
                yield return (relation, key, attribute.CascadeOperations);
            }
        }

        /// <summary>
        /// Only many-to-one relationships are read here. The library also handles one-to-one,
        /// one-to-many and many-to-many ones.
        /// </summary>
        public static void ReadChildren(SQLiteConnection c, object item)
        {
            foreach (var (relation, key, _) in ManyToOne(item.GetType()))
            {
                var child = c.Find(key.GetValue(item), c.GetMapping(relation.PropertyType));
                relation.SetValue(item, child);
            }
        }

        public static void InsertOrReplace(SQLiteConnection c, object element, bool recursive)
        {
            foreach (var (relation, key, cascade) in ManyToOne(element.GetType()))
            {
                var child = relation.GetValue(element);
                if (child == null)
                    continue;
                if (recursive && cascade.HasFlag(CascadeOperation.CascadeInsert))
                {
                    InsertOrReplace(c, child, true);
                }
                key.SetValue(element, c.GetMapping(child.GetType()).PK.GetValue(child));
            }
            c.InsertOrReplace(element);
        }
    }
}
