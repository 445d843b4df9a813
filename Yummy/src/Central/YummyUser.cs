/*
 * Represents a user across all organisations: global roles and permissions plus one OrgUser per
 * organisation. The constructor fills in blank organisation display names from the user's own.
 * Role and permission checks work as in OrgUser, comparing whole strings exactly, with a held root
 * permission covering its dotted children.
 */
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Central
{
    public class YummyUser
    {
        public YummyUser(
            int id,
            string username,
            string displayName,
            string email,
            string[] roles,
            string[] permissions,
            IEnumerable<OrgUser> organisations)
        {
            this.Id = id;
            this.Username = username;
            this.DisplayName = displayName;
            this.Email = email;
            this.Roles = roles;
            this.Permissions = permissions;
            this.Organisations = organisations;

            // Changes the passed OrgUser objects themselves: any with a null or empty display name
            // takes this user's DisplayName, which is why DisplayName is assigned before this
            // loop; Organisations is walked once here.
            foreach(var org in Organisations)
                if(string.IsNullOrEmpty(org.DisplayName))
                    org.SetDisplayName(DisplayName);
        }

        public int Id {get; private set;}

        public string Username {get; private set;}

        public string DisplayName {get; private set;}

        public string Email {get; private set;}

        public string[] Roles {get; private set;}
        public string[] Permissions {get; private set;}
        public IEnumerable<OrgUser> Organisations {get; private set;}

        #region roles & permissions
        public bool IsInRole(string role)
        {
            return Roles.Any(a=>a==role);
        }

        public bool IsInAnyRole(string roles)
        {
            // Split does not trim spaces, so "Sales, Finance" checks " Finance" and fails for it.
            var list = roles.Split(',');
            return IsInAnyRole(list);
        }

        /// <summary>
        /// Returns false for an empty list.
        /// </summary>
        public bool IsInAnyRole(params string[] roles)
        {
            foreach(var key in roles)
            {
                if(IsInRole(key))
                    return true;
            }
            return false;
        }

        public bool IsInAllRoles(string roles)
        {
            var list = roles.Split(',');
            return IsInAllRoles(list);
        }

        /// <summary>
        /// Returns true for an empty list.
        /// </summary>
        public bool IsInAllRoles(params string[] roles)
        {
            foreach(var key in roles)
            {
                if(!IsInRole(key))
                    return false;
            }
            return true;
        }



        public bool HasPermission(string permission)
        {
            if(Permissions.Any(a=>a==permission))
                return true;

            // Only the root before the first dot is tried, so "people.create" passes with "people"
            // held, but "people" does not pass with only "people.create" held.
            var idx = permission.IndexOf('.');
            if(idx > -1){
                var root = permission.Substring(0,idx);

                return Permissions.Any(a=>a==root);
            }
            return false;
        }

        /// <summary>
        /// Removes every copy of the role and assigns a new array, leaving any array obtained
        /// earlier from Roles unchanged.
        /// </summary>
        public void RemoveRole(string role)
        {
            if(IsInRole(role))
            {
                var result = (from x in this.Roles
                                where x != role
                                select x);

                this.Roles = result.ToArray();
            }
        }

        public void AddRole(string role)
        {
            if(!IsInRole(role))
            {
                var result = this.Roles.Concat(new [] {role});
                this.Roles = result.ToArray();
            }
        }
        #endregion
    }
}
