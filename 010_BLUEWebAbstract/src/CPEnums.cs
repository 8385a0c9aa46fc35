/*
 * Plain enums for template kinds, interface languages and edit actions; each value is a fixed
 * integer.
 */
namespace BLUE.Web.Abstract
{
    public enum TemplateType
    {
        None,
        Type1,
        Type2,
        Type3,
        Type4,
        Type5
    }

    public enum Languages
    {
        /// <summary>
        /// Each short code has the same number as its long name in LanguagesLong, so casting
        /// through int maps one to the other: Ger is 8, and (LanguagesLong)8 is German.
        /// </summary>
        Eng = 0,
        Jap = 1,
        Ara = 2,
        Rus = 3,
        Spa = 4,
        Kor = 5,
        Por = 6,
        Fre = 7,
        Ger = 8,
        Swe = 9,
        Ita = 10,
        Tur = 11,
        Dut = 12,
        Grk = 13,
        Chi = 14,
        Fin = 15,
        Pol = 16,
        Slo = 17,
        Hun = 18
    }

    public enum LanguagesLong
    {
        English = 0,
        Japanese = 1,
        Arabic = 2,
        Russian = 3,
        Spanish = 4,
        Korean = 5,
        Portuguese = 6,
        French = 7,
        German = 8,
        Swedish = 9,
        Italian = 10,
        Turkish = 11,
        Dutch = 12,
        Greek = 13,
        Chinese = 14,
        Finnish = 15,
        Polish = 16,
        Slovenian = 17,
        Hungarian = 18
    }

    public enum ActionType
    {
        /// <summary>
        /// Not_Set is 0, so an ActionType field that is never assigned reads as Not_Set.
        /// </summary>
        Not_Set = 0,
        Add = 1,
        Delete = 2,
        Update = 3,
        Edit = 4,
        Duplicate = 5,
        More = 6,
        Save = 7,
        Select = 8
    }
}
