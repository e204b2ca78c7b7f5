// Stand-in for Entity Framework 6 (System.Data.Entity) and its SQL Server database.
// SQL Server can't run here and no EF6 provider for a database that runs here is served, so this
// keeps each set in memory behind a lock, queried with LINQ, and writes every set the context
// touched to a JSON file under the folder of the appSetting "EntityStandIn.DataFolder" on
// SaveChanges; a set with no file yet starts from "EntityStandIn.SeedFolder" (data shipped with
// the site). Keys come from [Key]; an int key of 0 gets the next number on insert. DataAnnotations
// are validated in SaveChanges, which throws DbEntityValidationException as EF6 does.
// Only the members the site calls are here.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Hosting;
using Newtonsoft.Json;

namespace System.Data.Entity
{
    public enum EntityState { Detached = 1, Unchanged = 2, Added = 4, Deleted = 8, Modified = 16 }

    public class DbContextConfiguration
    {
        /// <summary>
        /// Stored but never read here; EF6 uses it to decide whether to create change-tracking
        /// proxies.
        /// </summary>
        public bool ProxyCreationEnabled { get; set; }
    }

    public class DbContext : IDisposable
    {
        internal readonly Dictionary<object, EntityState> changes = new Dictionary<object, EntityState>();
        internal readonly HashSet<Type> touched = new HashSet<Type>();

        public DbContext()
        {
            Configuration = new DbContextConfiguration { ProxyCreationEnabled = true };
            foreach (var p in GetType().GetProperties())
                if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                    p.SetValue(this, Activator.CreateInstance(p.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null));
        }

        /// <summary>
        /// The name or connection string is ignored here, while EF6 uses it to choose the database.
        /// </summary>
        public DbContext(string nameOrConnectionString) : this() { }

        public DbContextConfiguration Configuration { get; private set; }

        public DbEntityEntry<T> Entry<T>(T entity) where T : class
        {
            return new DbEntityEntry<T>(this, entity);
        }

        internal EntityState StateOf(object entity)
        {
            EntityState s;
            if (changes.TryGetValue(entity, out s)) return s;
            // Any object present in the shared rows reads Unchanged here, even if this context
            // never loaded it; EF6 reports Detached for entities the context does not track.
            return Store.Table(entity.GetType()).Contains(entity) ? EntityState.Unchanged : EntityState.Detached;
        }

        internal void SetState(object entity, EntityState state)
        {
            touched.Add(entity.GetType());
            if (state == EntityState.Unchanged || state == EntityState.Detached) changes.Remove(entity);
            else changes[entity] = state;
        }

        public virtual int SaveChanges()
        {
            var errors = changes.Where(c => c.Value != EntityState.Deleted)
                .Select(c => Store.Validate(c.Key)).Where(r => !r.IsValid).ToList();
            if (errors.Count > 0)
                throw new DbEntityValidationException("Validation failed for one or more entities. See 'EntityValidationErrors' property for more details.", errors);
            int n;
            lock (Store.Gate)
            {
                foreach (var c in changes)
                {
                    var table = Store.Table(c.Key.GetType());
                    if (c.Value == EntityState.Added) table.Insert(c.Key);
                    else if (c.Value == EntityState.Modified) table.Update(c.Key);
                    else if (c.Value == EntityState.Deleted) table.Delete(c.Key);
                }
                n = changes.Count;
                changes.Clear();
                foreach (var t in touched) Store.Table(t).Write();
            }
            return n;
        }

        /// <summary>
        /// Disposing does nothing here; EF6 disposes the context and then refuses further use.
        /// </summary>
        public void Dispose() { }
    }

    public class DbSet<T> : IQueryable<T> where T : class
    {
        readonly DbContext context;

        internal DbSet(DbContext context)
        {
            this.context = context;
            // Queries enumerate the same row objects that every context shares, unlike EF6, which
            // materializes separate instances per context. An edit to a queried row therefore
            // changes the stored row at once and reaches the file on the next SaveChanges of any
            // context that touched that type, with no change detection.
            var query = new EnumerableQuery<T>(Live());
            Expression = Expression.Constant(query);
            Provider = query;
        }

        IEnumerable<T> Live()
        {
            foreach (T row in this) yield return row;
        }

        public T Add(T entity)
        {
            context.SetState(entity, EntityState.Added);
            return entity;
        }

        public T Remove(T entity)
        {
            context.SetState(entity, EntityState.Deleted);
            return entity;
        }

        /// <summary>
        /// Only the first key value is used, and rows added but not yet saved are not searched; EF6
        /// Find checks the context's tracked and added entities first.
        /// </summary>
        public T Find(params object[] keyValues)
        {
            context.touched.Add(typeof(T));
            return (T)Store.Table(typeof(T)).Find(keyValues[0]);
        }

        public IEnumerator<T> GetEnumerator()
        {
            context.touched.Add(typeof(T));
            return Store.Table(typeof(T)).Rows().Cast<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get; private set; }
        public IQueryProvider Provider { get; private set; }
    }

    /// <summary>The rows of every entity type, shared by all contexts, and their files.</summary>
    internal static class Store
    {
        internal static readonly object Gate = new object();
        static readonly Dictionary<Type, Table> tables = new Dictionary<Type, Table>();

        internal static Table Table(Type type)
        {
            lock (Gate)
            {
                Table t;
                if (!tables.TryGetValue(type, out t)) tables[type] = t = new Table(type);
                return t;
            }
        }

        internal static string Folder(string setting, string fallback)
        {
            string path = ConfigurationManager.AppSettings[setting] ?? fallback;
            return path.StartsWith("~") && HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path) : path;
        }

        internal static DbEntityValidationResult Validate(object entity)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(entity, new ValidationContext(entity), results, true);
            return new DbEntityValidationResult(entity, results.Select(r => new DbValidationError(r.MemberNames.FirstOrDefault(), r.ErrorMessage)));
        }
    }

    internal class Table
    {
        readonly Type type;
        readonly PropertyInfo key;
        readonly List<object> rows = new List<object>();
        int lastId;

        internal Table(Type type)
        {
            this.type = type;
            key = type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute), true));
            string file = File(Store.Folder("EntityStandIn.DataFolder", "App_Data/db"));
            if (!IO.File.Exists(file)) file = File(Store.Folder("EntityStandIn.SeedFolder", "App_Data/seed"));
            if (IO.File.Exists(file))
                rows.AddRange(((IEnumerable)JsonConvert.DeserializeObject(IO.File.ReadAllText(file), typeof(List<>).MakeGenericType(type))).Cast<object>());
            if (key != null && key.PropertyType == typeof(int))
                lastId = rows.Select(r => (int)key.GetValue(r)).DefaultIfEmpty(0).Max();
        }

        string File(string folder) { return Path.Combine(folder, type.Name + ".json"); }

        internal List<object> Rows() { lock (Store.Gate) return rows.ToList(); }
        internal bool Contains(object e) { lock (Store.Gate) return rows.Contains(e); }

        internal object Find(object id)
        {
            lock (Store.Gate) return rows.FirstOrDefault(r => Equals(key.GetValue(r), Convert.ChangeType(id, key.PropertyType)));
        }

        internal void Insert(object e)
        {
            if (key != null && key.PropertyType == typeof(int) && (int)key.GetValue(e) == 0)
                key.SetValue(e, ++lastId);
            if (!rows.Contains(e)) rows.Add(e);
        }

        internal void Update(object e)
        {
            if (rows.Contains(e)) return;
            int i = rows.FindIndex(r => Equals(key.GetValue(r), key.GetValue(e)));
            if (i >= 0) rows[i] = e; else rows.Add(e);
        }

        internal void Delete(object e)
        {
            if (!rows.Remove(e) && key != null) rows.RemoveAll(r => Equals(key.GetValue(r), key.GetValue(e)));
        }

        internal void Write()
        {
            string file = File(Store.Folder("EntityStandIn.DataFolder", "App_Data/db"));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            IO.File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(rows, Formatting.Indented));
            if (IO.File.Exists(file)) IO.File.Delete(file);
            IO.File.Move(file + ".tmp", file);
        }
    }
}

namespace System.Data.Entity.Infrastructure
{
    public class DbEntityEntry<T> where T : class
    {
        readonly DbContext context;

        internal DbEntityEntry(DbContext context, T entity)
        {
            this.context = context;
            Entity = entity;
        }

        public T Entity { get; private set; }

        public EntityState State
        {
            get { return context.StateOf(Entity); }
            set { context.SetState(Entity, value); }
        }

        public DbPropertyValues CurrentValues { get { return new DbPropertyValues(this); } }

        public class DbPropertyValues
        {
            readonly DbEntityEntry<T> entry;
            internal DbPropertyValues(DbEntityEntry<T> entry) { this.entry = entry; }

            /// <summary>Copies the values of the like-named properties of <paramref name="values"/> onto the entity.</summary>
            public void SetValues(object values)
            {
                foreach (var from in values.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    var to = typeof(T).GetProperty(from.Name);
                    if (to == null || !to.CanWrite) continue;
                    Type target = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                    object v = from.GetValue(values);
                    if (v != null && !target.IsInstanceOfType(v)) v = Convert.ChangeType(v, target);
                    to.SetValue(entry.Entity, v);
                }
                // Marks the entity Modified whenever it was Unchanged, even if no value differed;
                // EF6 marks only the properties whose values changed.
                if (entry.State == EntityState.Unchanged) entry.State = EntityState.Modified;
            }
        }
    }
}

namespace System.Data.Entity.Validation
{
    public class DbValidationError
    {
        public DbValidationError(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }

        public string PropertyName { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    public class DbEntityValidationResult
    {
        public DbEntityValidationResult(object entity, IEnumerable<DbValidationError> errors)
        {
            Entity = entity;
            ValidationErrors = errors.ToList();
        }

        public object Entity { get; private set; }
        public ICollection<DbValidationError> ValidationErrors { get; private set; }
        public bool IsValid { get { return ValidationErrors.Count == 0; } }
    }

    public class DbEntityValidationException : DataException
    {
        public DbEntityValidationException(string message, IEnumerable<DbEntityValidationResult> entityValidationErrors) : base(message)
        {
            EntityValidationErrors = entityValidationErrors.ToList();
        }

        public IEnumerable<DbEntityValidationResult> EntityValidationErrors { get; private set; }
    }
}
