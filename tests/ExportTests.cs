/*
 * Runs the export process on the server for typed keys and reads the returned bytes back as XML
 * whose root is EntityDataLoad. It checks which element name and attributes each record gets, and
 * that the file loads into a new Manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxbeVel.Entities;
using VCLib.Entities;
using VCLib.ExpressionsEx;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        readonly Server server = new Server();

        /// <summary>
        /// Arguments alternate type name and key string, so an odd count throws at typesAndKeys[i +
        /// 1]. Every call overwrites the same temp file.
        /// </summary>
        XElement[] Export(params string[] typesAndKeys)
        {
            var filters = new List<EntityFilter>();
            for (var i = 0; i < typesAndKeys.Length; i += 2)
                filters.Add(new EntityFilter { TypeName = typesAndKeys[i], Value = new Guid(typesAndKeys[i + 1]) });
            var bytes = (byte[])server.Run("ann", "EntityDataExportProcess", filters);
            File.WriteAllBytes(path, bytes);
            var document = XDocument.Load(path);
            Assert.Equal("EntityDataLoad", document.Root.Name);
            return document.Root.Elements().ToArray();
        }

        /// <summary>
        /// Initialized with the instance, and xUnit builds a new instance per test, so each test
        /// gets its own temp file.
        /// </summary>
        readonly string path = Path.GetTempFileName();

        [Fact]
        public void RecordsOfTheSharedTypeAreExportedEachAsItsOwnTypeAndLoadBack()
        {
            var records = Export("IxbeVel.CHAT_MESSAGE", "40000000-0000-0000-0000-000000000001", "IxbeVel.CHAT_MESSAGE", "40000000-0000-0000-0000-000000000002");

            // Both keys are requested as the shared CHAT_MESSAGE type, yet each element takes its
            // record's concrete type. MessageTime is written as eight digits, and user and group
            // keys as Guid strings.
            Assert.Equal(new[] { "IxbeVel.CHAT_TEXT_MESSAGE", "IxbeVel.CHAT_DATA_MESSAGE" }, records.Select(r => r.Name.LocalName));
            Assert.Equal("20261205", (string)records[0].Attribute("MessageTime"));
            Assert.Equal(Server.Ben.ToString(), (string)records[0].Attribute("UserFrom"));
            Assert.Equal(Server.Crew.ToString(), (string)records[1].Attribute("ChatGroup"));
            var store = new Manager();
            store.Load(path);
            // Loading goes through Apartment.Current, so it is pointed at the file-backed store
            // before BaseClass.Load runs.
            Apartment.Current = new Apartment(store, null);
            var loaded = (ChatDataMessage)BaseClass.Load("IxbeVel.CHAT_MESSAGE", new Guid("40000000-0000-0000-0000-000000000002"));
            Assert.Equal(new DateTime(2026, 12, 6), loaded.MessageTime.Value);
            // An empty filter list gives null, not an empty document.
            Assert.Null(server.Run("ann", "EntityDataExportProcess", new List<EntityFilter>()));
        }

        [Fact]
        public void OnlyTheSetPropertiesThatApplyToARecordsTypeBecomeAttributes()
        {
            var text = Export("IxbeVel.CHAT_TEXT_MESSAGE", "40000000-0000-0000-0000-000000000001").Single();
            // Only the set properties that belong to the record's type become attributes, in this
            // order. Naming the base type or the concrete type yields identical XML.
            Assert.Equal(new[] { "ChatMessageID", "MessageTime", "UserFrom", "UserTo", "MessageText" }, text.Attributes().Select(a => a.Name.LocalName));
            var named = Export("IxbeVel.CHAT_MESSAGE", "40000000-0000-0000-0000-000000000002", "IxbeVel.CHAT_TEXT_MESSAGE", "40000000-0000-0000-0000-000000000001");
            Assert.Equal(text.ToString(), named[0].ToString());
            Assert.Equal("IxbeVel.CHAT_DATA_MESSAGE", named[1].Name.LocalName);

            var user = Export("IxbeVel.CHAT_TEXT_MESSAGE", "40000000-0000-0000-0000-000000000001", "VCLib.BASE_USERS", Server.Ben.ToString()).Single();
            Assert.Equal("VCLib.BASE_USERS", user.Name.LocalName);
            Assert.Equal(new[] { "UserID", "Login", "Person" }, user.Attributes().Select(a => a.Name.LocalName));
        }
    }
}
