// Stand-in for the VCLib framework (entities, their metadata and the in-memory entity store).
// It is not the framework: it keeps only the members that the project's files call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using GEst.Common;
using VCLib.AccessLayer;
using VCLib.Common;
using VCLib.Entities;
using VCLib.ExpressionsEx;

namespace GEst.Common
{
    public enum DataType { Guid, Date, String }
}

namespace VCLib.Common.ServerEntities
{
    /// <summary>Describes an entity class or property for the framework's designer; the store does not read it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class CompanyEntityAttribute : Attribute
    {
        public CompanyEntityAttribute(string id, string parent = null, string name = null, bool persistent = false) { }
    }
}

namespace VCLib.Common
{
    /// <summary>An entity type, made from an entity class when a module registers its assembly.</summary>
    public class EntityType
    {
        static readonly List<EntityType> all = new List<EntityType>();
        readonly List<EntityProperty> declared = new List<EntityProperty>();

        public string Name { get; private set; }
        public int Id { get; private set; }
        public EntityType Base { get; private set; }
        internal Type ClrType { get; private set; }

        /// <summary>The inherited properties first, then the type's own.</summary>
        public IEnumerable<EntityProperty> Properties => Base == null ? declared : Base.Properties.Concat(declared);
        public EntityProperty KeyProperty => Properties.First(p => p.IsKey);

        public static EntityType Find(string name) =>
            all.FirstOrDefault(t => t.Name == name) ?? throw new ArgumentException("Unknown entity type " + name);
        public static EntityType FromId(int id) => all[id - 1];

        /// <summary>True when the given type is this one or derives from it; deep follows the whole chain.</summary>
        public bool IsCompatible(EntityType type, bool deep)
        {
            for (var t = type; t != null; t = deep || t == type ? t.Base : null)
                if (t == this) return true;
            return false;
        }

        internal static bool IsEntityClass(Type t) =>
            typeof(BaseClass).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;

        internal static EntityType For(Type clr) => all.FirstOrDefault(t => t.ClrType == clr) ?? Register(clr);

        static EntityType Register(Type clr)
        {
            var baseClr = clr.BaseType;
            while (baseClr != null && !IsEntityClass(baseClr)) baseClr = baseClr.BaseType;
            var type = new EntityType { ClrType = clr, Base = baseClr == null ? null : For(baseClr) };
            var prototype = (BaseClass)Activator.CreateInstance(clr);
            type.Name = prototype.DataName;
            all.Add(type);
            type.Id = all.Count;
            // A field is named by the string its property's getter looks up: the getter runs once on the
            // prototype while the prototype's fields record that name.
            for (var c = clr; c != baseClr; c = c.BaseType)
                foreach (var p in c.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var property = EntityProperty.Create(p.PropertyType);
                    if (property == null) continue;
                    prototype.Recording = property;
                    p.GetValue(prototype);
                    property.Owner = type;
                    type.declared.Add(property);
                }
            return type;
        }
    }

    public class EntityProperty
    {
        public string Name { get; internal set; }
        public EntityType Owner { get; internal set; }
        public Type ValueType { get; internal set; }
        public bool IsKey { get; internal set; }
        public bool IsComputed { get; internal set; }
        public bool IsPersistent => !IsComputed;
        internal Type FieldType { get; set; }

        internal static EntityProperty Create(Type propertyType)
        {
            if (typeof(BaseClass).IsAssignableFrom(propertyType))
                return new ReferenceProperty { FieldType = typeof(ReferenceField), ValueType = typeof(Guid), target = propertyType };
            if (propertyType == typeof(EntityCollection))
                return new EntityProperty { FieldType = propertyType, ValueType = propertyType, IsComputed = true };
            if (propertyType == typeof(IdentityField))
                return new ValueProperty { FieldType = propertyType, ValueType = typeof(Guid), DataType = DataType.Guid, IsKey = true };
            if (propertyType == typeof(DateTimeField))
                return new ValueProperty { FieldType = propertyType, ValueType = typeof(DateTime), DataType = DataType.Date };
            if (propertyType == typeof(TextField))
                return new ValueProperty { FieldType = propertyType, ValueType = typeof(string), DataType = DataType.String };
            return null;
        }
    }

    public class ValueProperty : EntityProperty
    {
        public DataType DataType { get; internal set; }
    }

    public class ReferenceProperty : EntityProperty
    {
        internal Type target;
        public EntityType TargetType => EntityType.For(target);
    }

    /// <summary>The user that a request runs as.</summary>
    public class Session
    {
        public Session(VCLib.Entities.UserEntity user) { User = user; }

        public VCLib.Entities.UserEntity User { get; }
        public Guid? UserId => (Guid)User.UserID;
        public static Session Current => Apartment.Current?.Session;
    }

    internal static class Values
    {
        /// <summary>Brings a value to the type of a field; text dates are yyyyMMdd, as in EntityDataLoad.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid)) return Guid.Parse(value.ToString());
            if (type == typeof(DateTime) && value is string text) return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Compares two values, the first brought to the type of the second; null sorts first.</summary>
        internal static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            return Comparer<object>.Default.Compare(Convert(a, b.GetType()), b);
        }
    }
}

namespace VCLib.AccessLayer
{
    /// <summary>One stored record: its type and its field values, references as the referenced key.</summary>
    public class Data
    {
        internal string TypeName;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal EntityType Type => EntityType.Find(TypeName);
        internal object Key => Values.TryGetValue(Type.KeyProperty.Name, out var key) ? key : null;

        internal object Get(string field) => Values.TryGetValue(field, out var value) ? value : null;

        internal Data Clone()
        {
            var copy = new Data { TypeName = TypeName };
            foreach (var pair in Values) copy.Values.Add(pair.Key, pair.Value);
            return copy;
        }
    }
}

namespace VCLib.ExpressionsEx
{
    /// <summary>Where entities live while a request runs: the store and the session of its user.</summary>
    public class Apartment
    {
        public Apartment(VCLib.Entities.Manager manager, Session session)
        {
            Manager = manager;
            Session = session;
        }

        public VCLib.Entities.Manager Manager { get; }
        public Session Session { get; }
        public static Apartment Current { get; set; }

        public Data CreateData() => new Data();
    }
}

namespace VCLib.Entities
{
    /// <summary>The in-memory entity store, filled from an EntityDataLoad document.</summary>
    public class Manager
    {
        readonly List<Data> records = new List<Data>();
        readonly Dictionary<object, Data> byKey = new Dictionary<object, Data>();
        readonly Dictionary<string, int> numbers = new Dictionary<string, int>();

        internal IEnumerable<Data> Records => records;

        public Data Select(Apartment apartment, object key) => Get(key).Clone();

        internal Data Get(object key) =>
            key != null && byKey.TryGetValue(key, out var record) ? record : throw new KeyNotFoundException("No record has the key " + key);

        /// <summary>Stores a copy of the record in place of the one with its key, or as a new one.</summary>
        internal void Save(Data data)
        {
            var key = data.Type.KeyProperty.Name;
            if (data.Get(key) == null) data.Values[key] = Guid.NewGuid();
            var copy = data.Clone();
            if (byKey.TryGetValue(copy.Key, out var stored)) records[records.IndexOf(stored)] = copy;
            else records.Add(copy);
            byKey[copy.Key] = copy;
        }

        /// <summary>The next number of a numbering, kept per entity type id and name.</summary>
        internal int NextNumber(int entityId, string name)
        {
            var counter = entityId + "/" + name;
            numbers.TryGetValue(counter, out var last);
            return numbers[counter] = last + 1;
        }

        /// <summary>Reads an EntityDataLoad document: one element per record, named after its type, one attribute per field.</summary>
        public void Load(string path)
        {
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var data = new Data { TypeName = element.Name.LocalName };
                var properties = data.Type.Properties.ToList();
                foreach (var attribute in element.Attributes())
                {
                    var property = properties.FirstOrDefault(p => p.Name == attribute.Name.LocalName)
                        ?? throw new ArgumentException(data.TypeName + " has no field " + attribute.Name);
                    data.Values[property.Name] = Values.Convert(attribute.Value, property.ValueType);
                }
                Save(data);
            }
        }
    }

    /// <summary>The base of every entity class; an entity reads and writes its fields in its record.</summary>
    [Serializable]
    public abstract class BaseClass
    {
        protected BaseClass(string dataName)
        {
            DataName = dataName;
            Apartment = Apartment.Current;
            Record = BuildDefaultQuery();
            Record.TypeName = dataName;
        }

        protected BaseClass(Manager od, Apartment apartment, object pkValue)
        {
            Apartment = apartment;
            Record = BuildSelectQuery(od, apartment, pkValue);
            DataName = Record.TypeName;
        }

        protected BaseClass(SerializationInfo info, StreamingContext context) : this(info.GetString(nameof(DataName))) { }

        public string DataName { get; }
        public Apartment Apartment { get; }
        public Data Record { get; }
        public EntityType Type => EntityType.Find(DataName);
        public FieldCollection Fields => new FieldCollection(this);
        internal object Key => Record.Key;
        internal EntityProperty Recording;

        protected virtual Data BuildSelectQuery(Manager od, Apartment apartment, object pkValue) => od.Select(apartment, pkValue);
        protected virtual Data BuildDefaultQuery() => Apartment.CreateData();

        protected T GetChildObject<T>(string name) => (T)Fields[name].Resolve();
        protected void SetChildObject<T>(string name, T value) => Fields[name].Value = value;

        /// <summary>Writes the record to the store; a new record gets its key here.</summary>
        public void Save() => Apartment.Manager.Save(Record);

        /// <summary>Loads the record with the given key as an instance of the class of its type.</summary>
        public static BaseClass Load(string typeName, object key)
        {
            var apartment = Apartment.Current;
            var type = apartment.Manager.Get(key).Type;
            if (!EntityType.Find(typeName).IsCompatible(type, true))
                throw new KeyNotFoundException("No " + typeName + " has the key " + key);
            return (BaseClass)Activator.CreateInstance(type.ClrType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { apartment.Manager, apartment, key }, null);
        }
    }

    public class FieldCollection
    {
        readonly BaseClass entity;

        internal FieldCollection(BaseClass entity) { this.entity = entity; }

        public Field this[string name]
        {
            get
            {
                var property = entity.Recording;
                if (property != null) property.Name = name;
                else property = entity.Type.Properties.FirstOrDefault(p => p.Name == name)
                    ?? throw new ArgumentException(entity.DataName + " has no field " + name);
                var field = (Field)Activator.CreateInstance(property.FieldType);
                field.Entity = entity;
                field.Property = property;
                return field;
            }
        }
    }

    /// <summary>One field of one entity, read and written in the entity's record.</summary>
    public class Field
    {
        internal BaseClass Entity;
        internal EntityProperty Property;

        public virtual object Value
        {
            get => Entity.Record.Get(Property.Name);
            set => Entity.Record.Values[Property.Name] = Values.Convert(value, Property.ValueType);
        }

        public virtual object Resolve() => Value;

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

        public static explicit operator Guid(Field field) => (Guid)field.Value;
        public static explicit operator int(Field field) => Convert.ToInt32(field.Value, CultureInfo.InvariantCulture);
    }

    public class IdentityField : Field { }

    public class DateTimeField : Field { }

    public class TextField : Field { }

    /// <summary>The entities of another type that refer to this one; computed, not stored.</summary>
    public class EntityCollection : Field { }

    /// <summary>A field that holds the key of another entity.</summary>
    public class ReferenceField : Field
    {
        public override object Value
        {
            get => base.Value;
            set => base.Value = value is BaseClass entity ? entity.Key : value;
        }

        public override object Resolve() => Value == null ? null : BaseClass.Load(((ReferenceProperty)Property).TargetType.Name, Value);
    }

    /// <summary>The framework's user (table VCLib.BASE_USERS).</summary>
    public class UserEntity : BaseClass
    {
        public static readonly VCLib.Expressions.Column IdColumn = new VCLib.Expressions.Column("UserID");
        public static readonly VCLib.Expressions.Column PersonColumn = new VCLib.Expressions.Column("Person");

        public UserEntity() : base("VCLib.BASE_USERS") { }
        protected UserEntity(Manager od, Apartment apartment, object pkValue) : base(od, apartment, pkValue) { }

        public IdentityField UserID => (IdentityField)Fields["UserID"];
        public TextField Login => (TextField)Fields["Login"];
        public Person Person => (Person)Fields["Person"].Resolve();
    }

    /// <summary>The person of a user (table VCLib.PERSONS).</summary>
    public class Person : BaseClass
    {
        public static readonly VCLib.Expressions.Column FullNameColumn = new VCLib.Expressions.Column("FullName");

        public Person() : base("VCLib.PERSONS") { }
        protected Person(Manager od, Apartment apartment, object pkValue) : base(od, apartment, pkValue) { }

        public IdentityField PersonID => (IdentityField)Fields["PersonID"];
        public TextField FullName => (TextField)Fields["FullName"];
    }
}
