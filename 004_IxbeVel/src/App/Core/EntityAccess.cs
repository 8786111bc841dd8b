/*
 * Chains the entity library's calls behind named static methods. EntityFields.Of gives an entity's
 * field collection, FieldLookup.Get indexes it by name, and ObjectResolver and ValueStore read
 * through Resolve or write through Value on that field. Every selector returns Manager.Select for
 * an existing key, and every builder returns Apartment.CreateData for a new set, so the per-entity
 * classes differ only in name.
 */
using VCLib.AccessLayer;
using VCLib.Entities;
using VCLib.Expressions;
using VCLib.ExpressionsEx;

namespace App.Core
{
    // One-line forwarders that the entity classes call, each standing for one member access or constructor.
    internal static class FieldKeys { internal static Column Register(string name) => new Column(name); }
    internal static class EntityFields { internal static FieldCollection Of(BaseClass entity) => entity.Fields; }
    /// <summary>
    /// Indexes by field name only. Callers cast the returned Field to their own field type, so a
    /// field under that name with another type fails at the caller's cast.
    /// </summary>
    internal static class FieldLookup { internal static Field Get(FieldCollection fields, string name) => fields[name]; }
    internal static class ObjectResolver { internal static object Resolve(Field field) => field.Resolve(); }
    /// <summary>
    /// Assigns the raw object through the Value setter, with no conversion or check in between.
    /// </summary>
    internal static class ValueStore { internal static void Assign(Field field, object value) => field.Value = value; }
    internal static class ConnectionHandle { internal static Apartment GetApartment(BaseClass entity) => entity.Apartment; }
    /// <summary>
    /// Makes the same call as each chat selector below, just as EntitySetFactory matches each
    /// builder, so choosing one class over another changes nothing at run time.
    /// </summary>
    internal static class LocalSourceFactory { internal static Data Create(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class EntitySetFactory { internal static Data Create(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatFileSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatFileBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatGroupSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatGroupBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatGroupUserSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatGroupUserBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatMessageSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatMessageBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatPinnedUserSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatPinnedUserBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
    internal static class ChatTextMessageSelector { internal static Data Select(Manager manager, Apartment apartment, object key) => manager.Select(apartment, key); }
    internal static class ChatTextMessageBuilder { internal static Data Build(Apartment apartment) => apartment.CreateData(); }
}
