/*
 * Data shapes for web API requests and replies: a login form, news feed entries, scene text,
 * weather text, query ids and user details. They are property holders with no logic, except that
 * QueryParameters starts its three ids at -1.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BLUE.Global.Abstract;

namespace BLUE.Web.Abstract.CPWebApiModels
{
    public class LoginForm
    {
        #region Properties

        public string Username { get; set; }

        public string Password { get; set; }

        public string OrgKilid { get; set; }

        /// <summary>
        /// LoginType is an enum, so a form that leaves it unset holds its 0 member.
        /// </summary>
        public LoginType LoginType { get; set; }
        #endregion
    }

    public class NewsFeedItemModel
    {
        public string Display { get; set; }
        public string HTML { get; set; }
        public string ImageLink { get; set; }
    }

    public class PSceneModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public List<string> Texts { get; set; }
        public string FileName { get; set; }
        public BLUE.Abstract.MediaItemType ContentType { get; set; }
    }

    public class WeatherModel
    {
        public string Location { get; set; }
        public UnitSystem Unit { get; set; }
        public string Current { get; set; }
        public string Daily { get; set; }
        public string Periodical { get; set; }
    }

    public class QueryParameters
    {
        /// <summary>
        /// These are public fields, not properties. The constructor sets all three to -1, unlike
        /// the other models here, whose ints start at 0.
        /// </summary>
        public int OrgId;
        public int OffId;
        public int RequestId;

        public QueryParameters()
        {
            this.OrgId = -1;
            this.OffId = -1;
            this.RequestId = -1;
        }
    }

    public class UserModel
    {
        public string Name { get; set; }
        /// <summary>
        /// Title is held as an int, not as text.
        /// </summary>
        public int Title { get; set; }
        public string Image { get; set; }
        public string UserType { get; set; }
        public string UserSpecialty { get; set; }
        public string PhoneNumber { get; set; }
        public string StreetAddress { get; set; }
        public string CityStateProvince { get; set; }
    }
}
