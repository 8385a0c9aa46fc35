/*
 * Drives ScheduleDAO through calendars with working hours, appointments and their status changes,
 * recall advice, and colour and reason pick lists, all under the single-terminal setting. The
 * constructor saves a titled provider and a patient with a mobile number under fresh random ids.
 * SaveCalendar and Book then build every calendar and 30-minute appointment on top of those two,
 * so the rows each test reads back are its own. All times are offsets from the fixed day Day, and
 * most DAO calls report failure through an out Exception that the tests check with Assert.Null.
 */
using System;
using System.Linq;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The scheduling jobs (ScheduleDAO) of a standalone terminal against the SQL Server stand-in:
    /// calendars and working hours, appointments, recall advice and pick lists. Each test works in an
    /// office and organisation of its own, with a provider and a patient of its own.
    /// </summary>
    public class SchedulingJobTests
    {
        /// <summary>
        /// Shared by all instances; each test instance draws its own organisation and office ids
        /// from 1000 up to int.MaxValue - 1 and uses that pair for every row it saves.
        /// </summary>
        private static readonly Random Ids = new Random();
        /// <summary>
        /// Every time in the tests is an offset of this day, e.g. Day.AddHours(9.5) is 09:30 and
        /// Day.AddDays(7) falls on the same weekday a week later, which the weekly-hours tests
        /// depend on.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2031, 3, 10);   // a Monday
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _officeId = Ids.Next(1000, int.MaxValue);
        private readonly int _providerId;
        private readonly int _patientId;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a provider and a patient of
        /// its own. The network type is set before the two saves, so the saves and the test after
        /// them run as a single terminal. The Dr title is what later gives the provider's full name
        /// its prefix. The mobile contact is what recall advice reports as the client phone.
        /// </summary>
        public SchedulingJobTests()
        {
            AppSettings.NetworkType = NetworkType.Single;
            _providerId = TestData.SaveUser(_orgId, "Ada", "Lovelace", iFill: u => u.Title = Salutation.Dr).Id;
            _patientId = TestData.SavePatient(_orgId, "Jane", "Doe", c => c.Contacts.Add(new Contact(-1, ContactType.Mobile, "902 555 0101"))).Id;
        }

        /// <summary>
        /// Saves the given calendar, or a new one, after overwriting its office, name, provider and
        /// provider type, so callers can preset other fields such as CalendarType and Schedules.
        /// The name is "Chair " plus the office id, which the tests compare against. The calendar
        /// returned is the one ScheduleDAO hands back, carrying its new Id.
        /// </summary>
        private Calendar SaveCalendar(Calendar iCalendar = null)
        {
            var calendar = iCalendar ?? new Calendar();
            calendar.OfficeId = _officeId;
            calendar.Name = "Chair " + _officeId;
            calendar.ProviderId = _providerId;
            calendar.ProviderType = ProviderTypes.User;
            calendar = ScheduleDAO.CalendarSave(calendar, true, false, out Exception err);
            Assert.Null(err);
            return calendar;
        }

        /// <summary>
        /// Saves a 30-minute appointment for the test's patient and provider, placed by the
        /// provider. The status follows iFollowUpId: the default -1 gives Open, and any value below
        /// -1 gives Confirmed. The recall test passes the negated advice id, e.g. -42, which books
        /// as Confirmed; the advice then reads back as Booked.
        /// </summary>
        private Appointment Book(Calendar iCalendar, DateTime iFrom, string iReason, int iFollowUpId = -1, string iTreatmentType = "")
        {
            var appointment = ScheduleDAO.AppointmentSave(new Appointment
            {
                OfficeId = _officeId, ClientId = _patientId, CalendarId = iCalendar.Id, ProviderId = _providerId, AppPlacedByUserId = _providerId,
                AppFrom = iFrom, AppTo = iFrom.AddMinutes(30), Reason = iReason, Options = "0,0,0,0", TreatmentType = iTreatmentType,
                Status = iFollowUpId < -1 ? AppStatusType.Confirmed : AppStatusType.Open, FollowUpId = iFollowUpId,
            }, out Exception err);
            Assert.Null(err);
            return appointment;
        }

        [Fact]
        public void TwoAppointmentsBookedOnACalendarAreListedForTheDayAtTheirTimesOneMovedAndConfirmed()
        {
            var calendar = SaveCalendar();
            var first = Book(calendar, Day.AddHours(9), "Check-up");
            var second = Book(calendar, Day.AddHours(10), "Cleaning");

            // The first appointment, booked at 09:00, is moved to 11:00–11:30 and confirmed.
            // Asking for the day at 14:00 still returns the whole day ordered by start time, so
            // the untouched 10:00 appointment comes first.
            Assert.True(ScheduleDAO.AppointmentChangeTimes(first.Id, Day.AddHours(11), Day.AddHours(11.5), out Exception err));
            Assert.True(ScheduleDAO.AppointmentSetConfirm(first.Id, true, out err));
            var day = ScheduleDAO.CalendarGet(calendar.Id, _officeId, Day.AddHours(14), AppStatusType.No, false, true, out err);

            Assert.Null(err);
            Assert.Equal("Chair " + _officeId, day.Name);
            Assert.Equal(new[] { second.Id, first.Id }, day.Appointments.Select(a => a.Id));
            Assert.Equal(new[] { Day.AddHours(10), Day.AddHours(11) }, day.Appointments.Select(a => a.AppFrom));
            Assert.Equal(new[] { "Cleaning", "Check-up" }, day.Appointments.Select(a => a.Reason));
            // Only the moved and confirmed appointment reads as both confirmed and rescheduled;
            // the other, never moved or confirmed, gives false.
            Assert.Equal(new[] { false, true }, day.Appointments.Select(a => a.IsConfirmed && a.Rescheduled));
            // The client name comes back here in a pipe-separated form, not as first and last name
            // joined by a space as recall advice gives it.
            Assert.Equal("5|Jane|Doe", day.Appointments[0].ClientFullName);
            // ProviderFullName is already filled on the appointment AppointmentSave returns, with
            // the provider's title in front.
            Assert.Equal("Dr. Ada Lovelace", first.ProviderFullName);
        }

        [Fact]
        public void ACancelledAppointmentAndOneOfTheNextDayAreLeftOutOfTheDaysList()
        {
            var calendar = SaveCalendar();
            var late = Book(calendar, Day.AddHours(23.5), "Emergency");
            var cancelled = Book(calendar, Day.AddHours(9), "Check-up");
            Book(calendar, Day.AddDays(1), "Cleaning");

            Assert.True(ScheduleDAO.AppointmentChangeStatus(cancelled.Id, AppStatusType.Cancelled, "3|Patient ill", false, out Exception err));
            // The 23:30 appointment lies inside the range, while the one starting exactly at
            // Day.AddDays(1), the range end, is not listed, so that end behaves as exclusive.
            // AppStatusType.No lists the appointments that are not cancelled;
            // AppStatusType.Cancelled lists only the cancelled one.
            var listed = ScheduleDAO.AppointmentsGetByCalendar(calendar.Id, AppStatusType.No, Day, Day.AddDays(1), out err);
            var cancelledOnes = ScheduleDAO.AppointmentsGetByCalendar(calendar.Id, AppStatusType.Cancelled, Day, Day.AddDays(1), out err);

            Assert.Null(err);
            Assert.Equal(new[] { late.Id }, listed.Select(a => a.Id));
            Assert.Equal(new[] { cancelled.Id }, cancelledOnes.Select(a => a.Id));
            // The cancel reason text is stored and returned exactly as it was passed.
            Assert.Equal("3|Patient ill", cancelledOnes[0].CancelReasonDbString);
            // An id with no appointment gives false rather than an exception.
            Assert.False(ScheduleDAO.AppointmentChangeStatus(-5, AppStatusType.Cancelled, "", false, out err));
        }

        [Fact]
        public void TheFlagsTimesAndNotesSetOnAnAppointmentComeBackWithIt()
        {
            var appointment = Book(SaveCalendar(), Day.AddHours(9), "Check-up");
            // The history item is stamped with the provider's id; its two records are the note and
            // the reason change that are read back below.
            var note = new Appointment.AppHistoryItem(_providerId, Day);
            note.AddHistoryRecord(AppChangeType.Note, "", "Bring the x-rays");
            note.AddHistoryRecord(AppChangeType.Reason, "", "Check-up, x-rays");

            Assert.True(ScheduleDAO.AppointmentSetPreConfirm(appointment.Id, true, out Exception err));
            Assert.True(ScheduleDAO.AppointmentSeteConsult(appointment.Id, true, out err));
            Assert.True(ScheduleDAO.AppointmentSetAutoReminderTimes(appointment.Id, Day.AddDays(-2), Day.AddDays(-1), out err));
            Assert.True(ScheduleDAO.AppointmentSetQuestionnaireTimes(appointment.Id, Day.AddDays(-3), out err));
            Assert.True(ScheduleDAO.AppointmentSetQuestionType(appointment.Id, QuestionStatus.Positive, out err));
            Assert.True(ScheduleDAO.AppointmentUpdateNote(appointment.Id, note.ToXmlString(), out err));
            // After this status change, DrNotesCompleted reads back as 1 along with the new
            // status.
            Assert.True(ScheduleDAO.AppointmentChangeStatus(appointment.Id, AppStatusType.DoctorNotesComplete, "", true, out err));
            var saved = ScheduleDAO.AppointmentGetById(appointment.Id, -1, out err);

            Assert.Null(err);
            Assert.True(saved.opIsPreConfirmed && saved.IseConsult);
            Assert.Equal(new[] { Day.AddDays(-2), Day.AddDays(-1), Day.AddDays(-3) }, new[] { saved.TimeAutoPreConfirmationSent, saved.TimeAutoConfirmationSent, saved.TimeQuestionnareSent });
            Assert.Equal(QuestionStatus.Positive, saved.QuestionStatus);
            Assert.Equal(AppStatusType.DoctorNotesComplete, saved.Status);
            Assert.Equal(1, (int)saved.DrNotesCompleted);
            Assert.Equal("Bring the x-rays", saved.AppHistoryItems.Single().Note.Value_2);
            Assert.Equal("Check-up, x-rays", saved.AppHistoryItems[0].HistoryRecords.Single(r => r.ChangeType == AppChangeType.Reason).Value_2);
            // ModifiedByName is resolved from the stamped user id to the provider's titled full
            // name.
            Assert.Equal("Dr. Ada Lovelace", saved.AppHistoryItems[0].ModifiedByName);
            // Both time setters report false for an id with no appointment.
            Assert.False(ScheduleDAO.AppointmentSetAutoReminderTimes(-5, Day, Day, out err));
            Assert.False(ScheduleDAO.AppointmentSetQuestionnaireTimes(-5, Day, out err));
        }

        [Fact]
        public void APatientsAppointmentsAreFoundByOfficeProviderTreatmentTypeAndFromATimeOn()
        {
            var calendar = SaveCalendar();
            // Treatment types are stored as text. The search for "12" below matches "5|12" and
            // "12" but not "125", so it matches whole entries rather than substrings. The crown
            // two days on is inside the seven-day window, so only the type filter leaves it out.
            var first = Book(calendar, Day.AddHours(9), "Check-up", iTreatmentType: "5|12");
            var second = Book(calendar, Day.AddHours(13), "Filling", iTreatmentType: "12");
            var third = Book(calendar, Day.AddDays(2), "Crown", iTreatmentType: "125");

            // With 1 as the last argument, only the earliest of the patient's three appointments
            // comes back.
            var firstOnly = ScheduleDAO.AppointmentsGetBy(-1, _officeId, _patientId, AppStatusType.No, Day, Day.AddDays(7), 1, out Exception err);
            var ofType = ScheduleDAO.AppointmentGetByTreatmentType(-1, _officeId, _patientId, AppStatusType.No, Day, Day.AddDays(7), "12", out err);
            // Open appointments of the provider over the first day only, so the crown two days
            // later falls outside.
            var ofProvider = ScheduleDAO.AppointmentsGet(_officeId, _providerId, -1, AppStatusType.Open, Day, Day.AddDays(1), out err);
            // The provider id list is passed with a leading space and a trailing comma and still
            // matches. From 10:00 on, the 09:00 check-up is left out and the next two come back in
            // time order, within the limit of 5.
            var next = ScheduleDAO.AppointmentsGetNext(" " + _providerId + ",", Day.AddHours(10), 5, out err);

            Assert.Null(err);
            Assert.Equal(new[] { first.Id }, firstOnly.Select(a => a.Id));
            Assert.Equal(new[] { first.Id, second.Id }, ofType.Select(a => a.Id));
            Assert.Equal(new[] { first.Id, second.Id }, ofProvider.Select(a => a.Id));
            Assert.Equal(new[] { second.Id, third.Id }, next.Select(a => a.Id));
        }

        [Fact]
        public void ACalendarsWeeklyWorkingHoursComeBackOnTheSameWeekdayLater()
        {
            var calendar = new Calendar { CalendarType = CalendarTypes.Appointment };
            // One weekly 08:00–16:00 block on Day, saved along with the calendar.
            calendar.Schedules.Add(new UserSchedule { OfficeId = _officeId, From = Day.AddHours(8), To = Day.AddHours(16), EventType = UserStatusTypes.In_Office, ScheduleType = ScheduleTypes.Weekly, Status = StatusType.Active });
            calendar = SaveCalendar(calendar);

            // Asked for two weeks later, on the same weekday, the weekly block comes back. Its
            // minutes count from midnight: 8 × 60 = 480 and 16 × 60 = 960.
            var twoWeeksOn = ScheduleDAO.CalendarGet(calendar.Id, _officeId, Day.AddDays(14), AppStatusType.No, true, true, out Exception err);
            // The day after has no hours, so the weekly block repeats only on its own weekday.
            var tuesday = ScheduleDAO.UserSchedulesGetByCalendar(calendar.Id, StatusType.Active, Day.AddDays(15), out err);
            // Over the span from Day + 7 to Day + 8, the calendar is listed once, with CurrentDate
            // on Day + 7, where it has hours.
            var working = ScheduleDAO.CalendarsGetFor(_officeId, Day.AddDays(7), Day.AddDays(8), ProviderTypes.All, -1, true, false, true, false, out err);

            Assert.Null(err);
            Assert.Equal(new[] { calendar.Schedules[0].Id }, twoWeeksOn.Schedules.Select(s => s.Id));
            Assert.Equal(new[] { 480, 960 }, new[] { twoWeeksOn.Schedules[0].StartMin, twoWeeksOn.Schedules[0].EndMin });
            Assert.Equal(CalendarTypes.Appointment, twoWeeksOn.CalendarType);
            Assert.Equal("Dr. Ada Lovelace", twoWeeksOn.ProviderFullName);
            Assert.Empty(tuesday);
            Assert.Equal(new[] { Day.AddDays(7) }, working.Select(c => c.CurrentDate));
            // The provider is new to this test, so the calendar saved here is its only one.
            Assert.Equal(new[] { calendar.Id }, ScheduleDAO.CalenderGetIds(_providerId, ProviderTypes.User, out err));
        }

        [Fact]
        public void WorkingHoursAreMovedCopiedAndEndedWithTheirLaterCopiesOrByInterval()
        {
            var calendar = SaveCalendar();
            // Day-specific hours 08:00–12:00, moved to 09:00–13:00 and read again so that the
            // copies below carry the moved times.
            var hours = ScheduleDAO.UserScheduleSave(new UserSchedule { OfficeId = _officeId, CalendarId = calendar.Id, From = Day.AddHours(8), To = Day.AddHours(12), ScheduleType = ScheduleTypes.DaySpecific }, out Exception err);
            Assert.True(ScheduleDAO.UserScheduleChangeTimes(hours.Id, Day.AddHours(9), Day.AddHours(13), out err));
            hours = ScheduleDAO.UserScheduleGetById(hours.Id, _officeId, out err);
            // Copies are placed 7 and 14 days on; the second ends at Day + 14 days at 13:00, which
            // is the moved end shifted by whole days.
            var nextWeek = ScheduleDAO.UserScheduleReproduce(hours, 7, out err);
            var weekAfter = ScheduleDAO.UserScheduleReproduce(hours, 14, out err);
            // Lists the active hours on a given day offset; the lambda writes to the shared err
            // each time it runs.
            Func<int, int[]> confirmedOn = days => ScheduleDAO.UserSchedulesGetByCalendar(calendar.Id, StatusType.Active, Day.AddDays(days), out err).Select(s => s.Id).ToArray();
            // A week on, only the copy is found, because the original is day-specific.
            Assert.Equal(new[] { nextWeek.Id }, confirmedOn(7));

            // Deleting the first copy with the flag true also ends the later copy: both day lists
            // come back empty below.
            Assert.True(ScheduleDAO.UserScheduleChangeStatus(nextWeek.Id, StatusType.Deleted, true, out err));
            // Hides the provider's hours between Day and the next day, which catches the original
            // block.
            Assert.True(ScheduleDAO.UserScheduleChangeStatusByInterval(_officeId, _providerId, Day, Day.AddDays(1), StatusType.Hidden, out err));

            Assert.Null(err);
            Assert.Equal(Day.AddDays(14).AddHours(13), weekAfter.To);
            Assert.Empty(confirmedOn(7).Concat(confirmedOn(14)));
            Assert.Equal(new[] { hours.Id }, ScheduleDAO.UserSchedulesGetByCalendar(calendar.Id, StatusType.Hidden, Day, out err).Select(s => s.Id));
            // Looked up by id once hidden, the hours come back as an object with Id 0.
            Assert.Equal(0, ScheduleDAO.UserScheduleGetById(hours.Id, _officeId, out err).Id);
        }

        [Fact]
        public void ACalendarsNameIsCachedUntilUpdatedAndAnUnknownOneReadsAsAnError()
        {
            var calendar = SaveCalendar();
            // The cached lookups below run with the current office set to this test's office.
            AppProperties.CurrentOffice.Id = _officeId;

            Assert.Equal("Chair " + _officeId, ScheduleDAO.GetCachedCalendarNameById(calendar.Id));
            // Only the cache is given the new name; the calendar row is not saved again, yet the
            // next lookup returns the new name.
            ScheduleDAO.UpdateCachedCalendarName(new Calendar { Id = calendar.Id, Name = "Hygiene" });
            Assert.Equal("Hygiene", ScheduleDAO.GetCachedCalendarNameById(calendar.Id));
            // A negative id matches no calendar, and the lookup returns this fixed text instead of
            // throwing.
            Assert.Equal("error loading calendar", ScheduleDAO.GetCachedCalendarNameById(-_officeId));
        }

        [Fact]
        public void ARecallAdvisedWithAReasonIsListedAndBookedByConfirmingItsAppointment()
        {
            var reason = ScheduleDAO.ListBaseSave(new ListBase { OrgId = _orgId, UserId = _providerId, Name = "Six-month check" }, out Exception err);
            // A second advice for the same patient, one week out and with no reason. Its due date
            // is a week from today, so the six-month query below leaves it out.
            ScheduleDAO.NextAppointmentAdvise(new NextAppointment { ClientId = _patientId, UserId = _providerId, AppForOfficeId = _officeId, OrgId = _orgId, BookInUnits = 1, BookInUnitType = TimeMajorTypes.Week }, out err);
            var advice = new NextAppointment { ClientId = _patientId, UserId = _providerId, AppForOfficeId = _officeId, OrgId = _orgId, AdvisedById = _providerId, BookInUnits = 6, BookInUnitType = TimeMajorTypes.Month, AppDurationInMins = 30 };
            advice.AppReasons.Add(reason);
            // The six-month advice with its reason; its due date works out as today plus 6 months.
            advice = ScheduleDAO.NextAppointmentAdvise(advice, out err);
            Assert.Null(err);

            // Start and end are the same day, today plus six months, and still match an advice due
            // that day.
            var due = ScheduleDAO.NextAppointmentsGet(-1, -1, _officeId, _orgId, StatusType.Active, DateTime.Today.AddMonths(6), DateTime.Today.AddMonths(6), out err);
            Assert.Null(err);
            // Booking with the negated advice id links the appointment to the advice, which then
            // turns Booked with the appointment's id and time.
            var appointment = Book(SaveCalendar(), Day.AddHours(9), "Recall", -advice.Id);
            var booked = ScheduleDAO.NextAppointmentGetById(advice.Id, out err);

            Assert.Null(err);
            Assert.Equal(new[] { advice.Id }, due.Select(n => n.Id));
            Assert.Equal(new[] { "Six-month check" }, due[0].AppReasons.Select(r => r.Name));
            // Advice gives the client's first and last name joined by a space, unlike the
            // appointment's pipe-separated form.
            Assert.Equal(new[] { "Jane Doe", "Dr. Ada Lovelace" }, new[] { due[0].ClientFullName, due[0].UserFullName });
            Assert.Equal(DateTime.Today.AddMonths(6), due[0].DateDue);
            Assert.Equal(StatusType.Booked, booked.Status);
            Assert.Equal(appointment.Id, booked.AppId);
            Assert.Equal(Day.AddHours(9), booked.AppTime);
            Assert.Equal("Dr. Ada Lovelace", booked.BookedByUserFullName);
            string phone = "Mobile: 902 555 0101";
            // Both the due list and the single read give the patient's mobile number prefixed with
            // its contact type.
            Assert.Equal(new[] { phone, phone }, new[] { due[0].ClientPhone, booked.ClientPhone });
        }

        [Fact]
        public void BookingAMissingRecallFailsAndADismissedOneLeavesTheActiveList()
        {
            // An advice with no office, so that the patient filter alone has to find it.
            var advice = ScheduleDAO.NextAppointmentAdvise(new NextAppointment { ClientId = _patientId, UserId = _providerId, OrgId = _orgId, BookInUnits = 1, BookInUnitType = TimeMajorTypes.Week }, out Exception err);

            // Booking an advice id that this test never saved returns false.
            Assert.False(ScheduleDAO.NextAppointmentBook(new NextAppointment { Id = int.MaxValue, ClientId = _patientId }, out err));
            Assert.True(ScheduleDAO.NextAppointmentChangeStatus(advice.Id, StatusType.Dismiss, out err));
            Assert.Null(err);
            // Queried by patient, with -1 in the other id slots and the widest dates, the
            // dismissed advice has left the active list and shows up in the dismissed one.
            Assert.Empty(ScheduleDAO.NextAppointmentsGet(_patientId, -1, -1, -1, StatusType.Active, DateTime.MinValue, DateTime.MaxValue, out err));
            Assert.Equal(new[] { advice.Id }, ScheduleDAO.NextAppointmentsGet(_patientId, -1, -1, -1, StatusType.Dismiss, DateTime.MinValue, DateTime.MaxValue, out err).Select(n => n.Id));
        }

        [Fact]
        public void APickListIsReadBackByTypeAndStatusAndDeletedOnlyByItsOwner()
        {
            // Saves a list entry of the given type, owned by the provider, with the same value
            // text each time; the save error is not checked.
            ListBase Save(string iName, ListBaseTypes iType) => ScheduleDAO.ListBaseSave(new ListBase { OrgId = _orgId, UserId = _providerId, Name = iName, Type = iType, Status = StatusType.Active, Value = "-16776961|3" }, out Exception saveErr);
            var blue = Save("Surgery", ListBaseTypes.ColorCodings);
            var green = Save("Hygiene", ListBaseTypes.ColorCodings);
            Save("Check-up", ListBaseTypes.AppReasons);

            Assert.True(ScheduleDAO.ListBaseUpdateStatus(green.Id, StatusType.Hidden, out Exception err));
            // A delete under another user id returns true but removes nothing: the entry is still
            // listed and readable below.
            Assert.True(ScheduleDAO.ListBaseDelete(blue.Id, _orgId, _providerId + 1, out err));
            // The status filter text, with its space and a non-numeric entry, still yields the
            // active and the hidden colour in save order, and not the reason entry.
            var colours = ScheduleDAO.ListBaseGet(_orgId, _providerId, ListBaseTypes.ColorCodings, "1, x,2", out err);
            Assert.Null(err);
            // GetColorSchemes lists only the active colour and leaves the hidden one out.
            Assert.Equal(new[] { "Surgery" }, ScheduleDAO.GetColorSchemes(_orgId, _providerId).Select(t => t.Title));
            Assert.Equal(new[] { "Surgery", "Hygiene" }, colours.Select(l => l.Name));
            Assert.Equal(new[] { (int)StatusType.Active, (int)StatusType.Hidden }, colours.Select(l => (int)l.Status));
            Assert.Equal("-16776961|3", ScheduleDAO.ListBaseGetById(blue.Id, out err).Value);

            // Deleted by its owner, the entry is gone, and a read by id returns an object carrying
            // the new-id marker.
            Assert.True(ScheduleDAO.ListBaseDelete(blue.Id, _orgId, _providerId, out err));
            Assert.Null(err);
            Assert.Equal(ClassBase.NEW_ID, ScheduleDAO.ListBaseGetById(blue.Id, out err).Id);
        }
    }
}
