/*
 * Each test builds a model object, writes it out as XML or through ValueDB, reads it back into a
 * fresh instance and compares the fields. One test instead checks the display names of enum
 * values. Node is the helper shared by the XML tests: it turns serialized text into the element
 * that the XML-reading constructors take.
 */
using System;
using System.Xml;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Preferences;
using BLUE.Abstract.Schedule;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    public class AbstractModelTests
    {
        /// <summary>
        /// Parses the text into a new document and returns its root element, so a constructor gets
        /// the same node that ToXmlString produced. Malformed text throws from LoadXml.
        /// </summary>
        private static XmlNode Node(string iXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(iXml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ClientWithContactsIsReadBackFromItsXml()
        {
            var client = new Client { Id = 42, FirstName = "Ann", LastName = "Lee", Sex = Gender.Female };
            client.Contacts.Add(new Contact(7, ContactType.Email, "ann@example.com"));

            // Passing CompactType.Full makes the contacts list part of the XML, so the copy can be
            // expected to hold exactly one contact with the same type and value.
            var copy = new Client(Node(client.ToXmlString(CompactType.Full)));

            Assert.Equal(42, copy.Id);
            Assert.Equal("Ann", copy.FirstName);
            Assert.Equal("Lee", copy.LastName);
            Assert.Equal(Gender.Female, copy.Sex);
            Contact contact = Assert.Single(copy.Contacts);
            Assert.Equal(ContactType.Email, contact.Type);
            Assert.Equal("ann@example.com", contact.Value);
        }

        [Fact]
        public void AppointmentIsReadBackFromItsXml()
        {
            var from = new DateTime(2026, 12, 14, 9, 30, 0);
            // AppTo is 45 minutes after AppFrom, 10:15 on the same day. Both times must come back
            // equal to the tick.
            var appointment = new Appointment { Id = 5, ClientId = 42, AppFrom = from, AppTo = from.AddMinutes(45), Status = AppStatusType.Confirmed, Reason = "Check-up" };

            var copy = new Appointment(Node(appointment.ToXmlString()));

            Assert.Equal(5, copy.Id);
            Assert.Equal(42, copy.ClientId);
            Assert.Equal(from, copy.AppFrom);
            Assert.Equal(from.AddMinutes(45), copy.AppTo);
            Assert.Equal(AppStatusType.Confirmed, copy.Status);
            Assert.Equal("Check-up", copy.Reason);
        }

        [Fact]
        public void RevisionActionsAreNamedWithSpaces()
        {
            // Each underscore in an enum member's name is expected to become a space in its
            // display name.
            Assert.Equal("Crossed Out", LangEnums.HistRevActionTypesName(HistRevActionTypes.Crossed_Out));
            Assert.Equal("Note Type Changed", LangEnums.HistRevActionTypesName(HistRevActionTypes.Note_Type_Changed));
        }

        [Fact]
        public void FontPreferencesWriteAndReadTheirValues()
        {
            var preferences = new FontPreferences { HistoryNote = FontSize.Large, NoteModeuleWorkPad = FontSize.Small };

            // Only ValueDB is copied into the new object, so every value asserted below must
            // travel in it. The two sizes that were set come back, and NoteModeuleNewNote, which
            // was never set, is expected to read as Medium.
            var copy = new FontPreferences { ValueDB = preferences.ValueDB };

            Assert.Equal(AppType.PrefsFontPreferences, copy.AppType);
            Assert.Equal(FontSize.Large, copy.HistoryNote);
            Assert.Equal(FontSize.Medium, copy.NoteModeuleNewNote);
            Assert.Equal(FontSize.Small, copy.NoteModeuleWorkPad);
        }
    }
}
