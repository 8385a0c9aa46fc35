/*
 * Each DAO call reports failure through its out error, which is checked right after the call. The
 * first failure prints its message and ends the run with exit code 1. A full run exits with 0.
 */
using System;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace Example
{
    /// <summary>
    /// Runs as a standalone terminal, so the DAOs reach the database themselves (the SQL Server
    /// stand-in): saves two note templates in a category and a country with a province, then lists
    /// what the database gives back.
    /// </summary>
    public static class Program
    {
        private const int OrgId = 1;
        private const int CategoryId = 100;

        public static int Main()
        {
            // Set before the first DAO call, so every call below runs in this network mode.
            AppSettings.NetworkType = NetworkType.Single;
            Exception err;

            foreach (string text in new[] { "Patient tolerated the procedure well.", "Post-operative instructions given." })
            {
                // Every template goes to the same category and org, and these are the ones the
                // read below asks for.
                NoteDAO.Save(new NoteTemplate { CategoryId = CategoryId, OrgId = OrgId, UserId = 1, UserType = UserTypes.Doctor, Value = text }, out err);
                if (err != null) return Fail(err);
            }
            var notes = NoteDAO.Get(CategoryId, OrgId, UserTypes.All, -1, StatusType.Active, true, out err);
            if (err != null) return Fail(err);
            Console.WriteLine("Note templates in category " + CategoryId + ":");
            foreach (var note in notes)
                Console.WriteLine("  #" + note.Id + " " + note.Value);

            var country = new Country { Name = "Norway", Code = "NO" };
            // The province goes into the country's list before saving, so the single CountrySave
            // call carries both.
            country.Provinces.Add(new Province { Name = "Oslo", Code = "03" });
            CountryDAO.CountrySave(country, out err);
            if (err != null) return Fail(err);
            var countries = CountryDAO.CountryGet(true, out err);
            if (err != null) return Fail(err);
            Console.WriteLine("Countries:");
            foreach (var saved in countries)
            {
                Console.WriteLine("  #" + saved.Id + " " + saved.Name + " (" + saved.Code + ")");
                // Lists each country's provinces as the read returns them, nested under their
                // country.
                foreach (var province in saved.Provinces)
                    Console.WriteLine("    #" + province.Id + " " + province.Name + " (" + province.Code + ")");
            }
            return 0;
        }

        /// <summary>
        /// Writes to standard error, not standard output, and returns the exit code that Main hands
        /// back.
        /// </summary>
        private static int Fail(Exception iErr)
        {
            Console.Error.WriteLine(iErr.Message);
            return 1;
        }
    }
}
