/*
 * Represents a user's membership of one organisation, with its own roles and permissions. Role
 * checks compare whole strings exactly, and the comma-separated overloads split their input and
 * delegate to the array versions. Permission checks also accept a held root permission for a
 * dotted child, and AddRole and RemoveRole replace the Roles array instead of changing it in
 * place.
 */
using System.Linq;

namespace Yummy.Central
{
    public class OrgUser
    {
        public OrgUser(
            string organisationCode,
            string username,
            string displayName,
            string[] roles,
            string[] permissions,
            int? employeeId)
        {
            this.OrganisationCode = organisationCode;
            this.Username = username;
            this.DisplayName = displayName;
            this.Roles = roles;
            this.Permissions = permissions;
            this.EmployeeId = employeeId;
        }

        public string OrganisationCode {get; private set;}

        public string Username {get; private set;}

        public string DisplayName {get; private set;}

        public string[] Roles {get; private set;}

        public string[] Permissions {get; private set;}

        public int? EmployeeId {get; private set;}

        #region roles & permissions
        /// <summary>
        /// Uses string equality, so matching is ordinal and case-sensitive: "finance" does not
        /// match "Finance".
        /// </summary>
        public bool IsInRole(string role)
        {
            return this.Roles.Any(a=>a==role);
        }

        public bool IsInAnyRole(string roles)
        {
            // Split does not trim, so "Finance, Shed" yields " Shed" with a leading space, which
            // matches no role.
            var list = roles.Split(',');
            return IsInAnyRole(list);
        }

        /// <summary>
        /// With no roles given the loop never runs and the result is false.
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
        /// With no roles given the result is true.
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

            // Only the part before the first dot is tried: for "perf.pick" holding "perf" is
            // enough, while holding "perf.pick" does not grant "perf".
            var idx = permission.IndexOf('.');
            if(idx > -1){
                var root = permission.Substring(0,idx);

                return Permissions.Any(a=>a==root);
            }
            return false;
        }

        public bool HasPermissionExplicit(string permission)
        {
            return Permissions.Any(a=>a==permission);
        }

        public void SetDisplayName(string name)
        {
            DisplayName = name;
        }

        public void RemoveRole(string role)
        {
            if(IsInRole(role))
            {
                // Drops every copy of the role, not just the first, and the new array leaves any
                // array read earlier from Roles unchanged.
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
