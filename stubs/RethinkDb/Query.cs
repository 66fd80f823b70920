// Stand-in for the RethinkDb driver's queries and the server that runs them: each database is a
// folder and each table a JSON file of its rows, written with DataContractJsonSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization.Json;

namespace RethinkDb
{
    /// <summary>
    /// A query is only a description: nothing is read or written until a connection runs it on
    /// its cluster's folder.
    /// </summary>
    public interface IQuery<out TResult>
    {
        TResult Run(string clusterFolder);
    }

    public interface IDatabaseQuery
    {
        string Name { get; }
    }

    /// <summary>
    /// The rows of a table, or those of them that a filter selects, in the order asked for.
    /// </summary>
    public interface ITableQuery<T> : IQuery<IEnumerable<T>>
    {
        ITableQuery<T> Filter(Expression<Func<T, bool>> predicate);
        ITableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key);
    }

    public static class Query
    {
        public static IQuery<List<string>> DbList()
        {
            return new Work<List<string>>(cluster => Directory.GetDirectories(cluster).Select(Path.GetFileName).ToList());
        }

        public static IQuery<int> DbCreate(string name)
        {
            return new Work<int>(cluster => { Directory.CreateDirectory(Path.Combine(cluster, name)); return 1; });
        }

        public static IDatabaseQuery Db(string name)
        {
            return new DatabaseQuery(name);
        }

        public static IQuery<List<string>> TableList(IDatabaseQuery db)
        {
            return new Work<List<string>>(cluster =>
                Directory.GetFiles(Path.Combine(cluster, db.Name), "*.json").Select(Path.GetFileNameWithoutExtension).ToList());
        }

        /// <summary>
        /// A new table holds no rows: an empty JSON array.
        /// </summary>
        public static IQuery<int> TableCreate(IDatabaseQuery db, string name)
        {
            return new Work<int>(cluster => { File.WriteAllText(Path.Combine(cluster, db.Name, name + ".json"), "[]"); return 1; });
        }

        public static ITableQuery<T> Table<T>(this IDatabaseQuery db, string name)
        {
            return new TableQuery<T>(db, name, rows => rows);
        }

        /// <summary>
        /// The index's name is kept beside the table, one name a line; nothing reads it back.
        /// </summary>
        public static IQuery<int> IndexCreate<T, TIndex>(ITableQuery<T> table, string name, Expression<Func<T, TIndex>> index)
        {
            return new Work<int>(cluster =>
            {
                File.AppendAllLines(Path.ChangeExtension(((TableQuery<T>)table).FilePath(cluster), ".indexes"), new[] { name });
                return 1;
            });
        }

        public static IQuery<int> Insert<T>(ITableQuery<T> table, T row)
        {
            return new Work<int>(cluster => ((TableQuery<T>)table).Change(cluster, rows => { rows.Add(row); return 1; }));
        }

        /// <summary>
        /// Each selected row gets the members that the initializer names, evaluated when the query
        /// runs; its other members stay as stored. The result is the number of rows changed.
        /// </summary>
        public static IQuery<int> Update<T>(ITableQuery<T> selection, Expression<Func<T, T>> update)
        {
            var query = (TableQuery<T>)selection;
            return new Work<int>(cluster => query.Change(cluster, rows =>
            {
                var values = ((MemberInitExpression)update.Body).Bindings.Cast<MemberAssignment>()
                    .Select(b => (b.Member, Value: Expression.Lambda(b.Expression, update.Parameters).Compile()))
                    .ToList();
                var selected = query.Select(rows).ToList();
                foreach (T row in selected)
                    foreach (var (member, value) in values)
                    {
                        if (member is FieldInfo field)
                            field.SetValue(row, value.DynamicInvoke(row));
                        else
                            ((PropertyInfo)member).SetValue(row, value.DynamicInvoke(row));
                    }
                return selected.Count;
            }));
        }
    }

    class Work<TResult> : IQuery<TResult>
    {
        readonly Func<string, TResult> work;

        public Work(Func<string, TResult> work)
        {
            this.work = work;
        }

        public TResult Run(string clusterFolder)
        {
            return work(clusterFolder);
        }
    }

    class DatabaseQuery : IDatabaseQuery
    {
        public string Name { get; }

        public DatabaseQuery(string name)
        {
            Name = name;
        }
    }

    class TableQuery<T> : ITableQuery<T>
    {
        readonly IDatabaseQuery db;
        readonly string name;
        public readonly Func<IEnumerable<T>, IEnumerable<T>> Select;

        public TableQuery(IDatabaseQuery db, string name, Func<IEnumerable<T>, IEnumerable<T>> select)
        {
            this.db = db;
            this.name = name;
            Select = select;
        }

        public ITableQuery<T> Filter(Expression<Func<T, bool>> predicate)
        {
            return new TableQuery<T>(db, name, rows => Select(rows).Where(predicate.Compile()));
        }

        public ITableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key)
        {
            return new TableQuery<T>(db, name, rows => Select(rows).OrderBy(key.Compile()));
        }

        public IEnumerable<T> Run(string clusterFolder)
        {
            return Select(Load(clusterFolder)).ToList();
        }

        public string FilePath(string clusterFolder)
        {
            return Path.Combine(clusterFolder, db.Name, name + ".json");
        }

        /// <summary>
        /// Reads the whole table, lets the change work on its rows and writes them all back.
        /// </summary>
        public int Change(string clusterFolder, Func<List<T>, int> change)
        {
            List<T> rows = Load(clusterFolder);
            int count = change(rows);
            using (FileStream file = File.Create(FilePath(clusterFolder)))
                new DataContractJsonSerializer(typeof(List<T>)).WriteObject(file, rows);
            return count;
        }

        List<T> Load(string clusterFolder)
        {
            using (FileStream file = File.OpenRead(FilePath(clusterFolder)))
                return (List<T>)new DataContractJsonSerializer(typeof(List<T>)).ReadObject(file);
        }
    }
}
