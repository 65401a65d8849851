using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the user and team administration calls. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class AdminAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Creates a team.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string CreateTeam(string team_name, string members)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (team_name != null)
            {
                queryVariables.Add("team_name", HttpUtility.UrlEncode(team_name));
            }
            if (members != null)
            {
                queryVariables.Add("members", HttpUtility.UrlEncode(members));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(CREATE_TEAM_URI);
        }

        /// <summary>
        /// Creates a user.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string CreateUser(string first_name, string last_name, string email_address, string roles, string teams)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (first_name != null)
            {
                queryVariables.Add("first_name", HttpUtility.UrlEncode(first_name));
            }
            if (last_name != null)
            {
                queryVariables.Add("last_name", HttpUtility.UrlEncode(last_name));
            }
            if (email_address != null)
            {
                queryVariables.Add("email_address", HttpUtility.UrlEncode(email_address));
            }
            if (roles != null)
            {
                queryVariables.Add("roles", HttpUtility.UrlEncode(roles));
            }
            if (teams != null)
            {
                queryVariables.Add("teams", HttpUtility.UrlEncode(teams));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(CREATE_USER_URI);
        }

        /// <summary>
        /// Deletes a team.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DeleteTeam(string team_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (team_id != null)
            {
                queryVariables.Add("team_id", HttpUtility.UrlEncode(team_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DELETE_TEAM_URI);
        }

        /// <summary>
        /// Deletes a user, named by user name or custom ID.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DeleteUser(string username, string custom_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (username != null)
            {
                queryVariables.Add("username", HttpUtility.UrlEncode(username));
            }
            if (custom_id != null)
            {
                queryVariables.Add("custom_id", HttpUtility.UrlEncode(custom_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DELETE_USER_URI);
        }

        /// <summary>
        /// Retrieves the list of eLearning curricula.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetCurriculumList()
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();

            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_CURRICULUM_LIST_URI);
        }

        /// <summary>
        /// Retrieves the list of teams.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetTeamList()
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();

            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_TEAM_LIST_URI);
        }

        /// <summary>
        /// Retrieves the list of eLearning tracks.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetTrackList()
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();

            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_TRACK_LIST_URI);
        }

        /// <summary>
        /// Retrieves a user, named by user name or custom ID.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetUserInfo(string username, string custom_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (username != null)
            {
                queryVariables.Add("username", HttpUtility.UrlEncode(username));
            }
            if (custom_id != null)
            {
                queryVariables.Add("custom_id", HttpUtility.UrlEncode(custom_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_USER_INFO_URI);
        }

        /// <summary>
        /// Retrieves the users that match every given filter.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetUserList(string first_name, string last_name, string custom_id, string email_address, string login_account_type, string phone, string teams, string roles, string is_saml_user, string login_enabled, string requires_token, string is_elearning_manager, string elearning_manager, string elearning_track, string elearning_curriculum, string keep_elearning_active, string custom_one, string custom_two, string custom_three, string custom_four, string custom_five)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (first_name != null)
            {
                queryVariables.Add("first_name", HttpUtility.UrlEncode(first_name));
            }
            if (last_name != null)
            {
                queryVariables.Add("last_name", HttpUtility.UrlEncode(last_name));
            }
            if (custom_id != null)
            {
                queryVariables.Add("custom_id", HttpUtility.UrlEncode(custom_id));
            }
            if (email_address != null)
            {
                queryVariables.Add("email_address", HttpUtility.UrlEncode(email_address));
            }
            if (login_account_type != null)
            {
                queryVariables.Add("login_account_type", HttpUtility.UrlEncode(login_account_type));
            }
            if (phone != null)
            {
                queryVariables.Add("phone", HttpUtility.UrlEncode(phone));
            }
            if (teams != null)
            {
                queryVariables.Add("teams", HttpUtility.UrlEncode(teams));
            }
            if (roles != null)
            {
                queryVariables.Add("roles", HttpUtility.UrlEncode(roles));
            }
            if (is_saml_user != null)
            {
                queryVariables.Add("is_saml_user", HttpUtility.UrlEncode(is_saml_user));
            }
            if (login_enabled != null)
            {
                queryVariables.Add("login_enabled", HttpUtility.UrlEncode(login_enabled));
            }
            if (requires_token != null)
            {
                queryVariables.Add("requires_token", HttpUtility.UrlEncode(requires_token));
            }
            if (is_elearning_manager != null)
            {
                queryVariables.Add("is_elearning_manager", HttpUtility.UrlEncode(is_elearning_manager));
            }
            if (elearning_manager != null)
            {
                queryVariables.Add("elearning_manager", HttpUtility.UrlEncode(elearning_manager));
            }
            if (elearning_track != null)
            {
                queryVariables.Add("elearning_track", HttpUtility.UrlEncode(elearning_track));
            }
            if (elearning_curriculum != null)
            {
                queryVariables.Add("elearning_curriculum", HttpUtility.UrlEncode(elearning_curriculum));
            }
            if (keep_elearning_active != null)
            {
                queryVariables.Add("keep_elearning_active", HttpUtility.UrlEncode(keep_elearning_active));
            }
            if (custom_one != null)
            {
                queryVariables.Add("custom_one", HttpUtility.UrlEncode(custom_one));
            }
            if (custom_two != null)
            {
                queryVariables.Add("custom_two", HttpUtility.UrlEncode(custom_two));
            }
            if (custom_three != null)
            {
                queryVariables.Add("custom_three", HttpUtility.UrlEncode(custom_three));
            }
            if (custom_four != null)
            {
                queryVariables.Add("custom_four", HttpUtility.UrlEncode(custom_four));
            }
            if (custom_five != null)
            {
                queryVariables.Add("custom_five", HttpUtility.UrlEncode(custom_five));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_USER_LIST_URI);
        }

        /// <summary>
        /// Updates a team.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateTeam(string members, string team_id, string team_name)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (members != null)
            {
                queryVariables.Add("members", HttpUtility.UrlEncode(members));
            }
            if (team_id != null)
            {
                queryVariables.Add("team_id", HttpUtility.UrlEncode(team_id));
            }
            if (team_name != null)
            {
                queryVariables.Add("team_name", HttpUtility.UrlEncode(team_name));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(UPDATE_TEAM_URI);
        }

        /// <summary>
        /// Updates a user, named by user name or custom ID.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateUser(string username, string custom_id, string first_name, string last_name, string email_address, string new_custom_id, string login_account_type, string phone, string teams, string roles, string is_saml_user, string login_enabled, string requires_token, string is_elearning_manager, string elearning_manager, string elearning_track, string elearning_curriculum, string keep_elearning_active, string custom_one, string custom_two, string custom_three, string custom_four, string custom_five)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (username != null)
            {
                queryVariables.Add("username", HttpUtility.UrlEncode(username));
            }
            if (custom_id != null)
            {
                queryVariables.Add("custom_id", HttpUtility.UrlEncode(custom_id));
            }
            if (first_name != null)
            {
                queryVariables.Add("first_name", HttpUtility.UrlEncode(first_name));
            }
            if (last_name != null)
            {
                queryVariables.Add("last_name", HttpUtility.UrlEncode(last_name));
            }
            if (email_address != null)
            {
                queryVariables.Add("email_address", HttpUtility.UrlEncode(email_address));
            }
            if (new_custom_id != null)
            {
                queryVariables.Add("new_custom_id", HttpUtility.UrlEncode(new_custom_id));
            }
            if (login_account_type != null)
            {
                queryVariables.Add("login_account_type", HttpUtility.UrlEncode(login_account_type));
            }
            if (phone != null)
            {
                queryVariables.Add("phone", HttpUtility.UrlEncode(phone));
            }
            if (teams != null)
            {
                queryVariables.Add("teams", HttpUtility.UrlEncode(teams));
            }
            if (roles != null)
            {
                queryVariables.Add("roles", HttpUtility.UrlEncode(roles));
            }
            if (is_saml_user != null)
            {
                queryVariables.Add("is_saml_user", HttpUtility.UrlEncode(is_saml_user));
            }
            if (login_enabled != null)
            {
                queryVariables.Add("login_enabled", HttpUtility.UrlEncode(login_enabled));
            }
            if (requires_token != null)
            {
                queryVariables.Add("requires_token", HttpUtility.UrlEncode(requires_token));
            }
            if (is_elearning_manager != null)
            {
                queryVariables.Add("is_elearning_manager", HttpUtility.UrlEncode(is_elearning_manager));
            }
            if (elearning_manager != null)
            {
                queryVariables.Add("elearning_manager", HttpUtility.UrlEncode(elearning_manager));
            }
            if (elearning_track != null)
            {
                queryVariables.Add("elearning_track", HttpUtility.UrlEncode(elearning_track));
            }
            if (elearning_curriculum != null)
            {
                queryVariables.Add("elearning_curriculum", HttpUtility.UrlEncode(elearning_curriculum));
            }
            if (keep_elearning_active != null)
            {
                queryVariables.Add("keep_elearning_active", HttpUtility.UrlEncode(keep_elearning_active));
            }
            if (custom_one != null)
            {
                queryVariables.Add("custom_one", HttpUtility.UrlEncode(custom_one));
            }
            if (custom_two != null)
            {
                queryVariables.Add("custom_two", HttpUtility.UrlEncode(custom_two));
            }
            if (custom_three != null)
            {
                queryVariables.Add("custom_three", HttpUtility.UrlEncode(custom_three));
            }
            if (custom_four != null)
            {
                queryVariables.Add("custom_four", HttpUtility.UrlEncode(custom_four));
            }
            if (custom_five != null)
            {
                queryVariables.Add("custom_five", HttpUtility.UrlEncode(custom_five));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(UPDATE_USER_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the createteam API call.
        /// </summary>
        public const string CREATE_TEAM_URI = "api/createteam.do";

        /// <summary>
        /// URI for the createuser API call.
        /// </summary>
        public const string CREATE_USER_URI = "api/createuser.do";

        /// <summary>
        /// URI for the deleteteam API call.
        /// </summary>
        public const string DELETE_TEAM_URI = "api/deleteteam.do";

        /// <summary>
        /// URI for the deleteuser API call.
        /// </summary>
        public const string DELETE_USER_URI = "api/deleteuser.do";

        /// <summary>
        /// URI for the getcurriculumlist API call.
        /// </summary>
        public const string GET_CURRICULUM_LIST_URI = "api/getcurriculumlist.do";

        /// <summary>
        /// URI for the getteamlist API call.
        /// </summary>
        public const string GET_TEAM_LIST_URI = "api/getteamlist.do";

        /// <summary>
        /// URI for the gettracklist API call.
        /// </summary>
        public const string GET_TRACK_LIST_URI = "api/gettracklist.do";

        /// <summary>
        /// URI for the getuserinfo API call.
        /// </summary>
        public const string GET_USER_INFO_URI = "api/getuserinfo.do";

        /// <summary>
        /// URI for the getuserlist API call.
        /// </summary>
        public const string GET_USER_LIST_URI = "api/getuserlist.do";

        /// <summary>
        /// URI for the updateteam API call.
        /// </summary>
        public const string UPDATE_TEAM_URI = "api/updateteam.do";

        /// <summary>
        /// URI for the updateuser API call.
        /// </summary>
        public const string UPDATE_USER_URI = "api/updateuser.do";
        #endregion
    }
}
