using System;
using System.Text;
using System.Security.Principal;
using System.Collections.Specialized;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.CoreInterfaces;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    ///   A simple implementation of a TFPrincipal, which is simply a separation of an 
    ///   ITFIdentity and a set of roles
    /// </summary>
    /// <remarks>
    ///   <para>
    ///   This class provides an abastraction layer around an ITFPrincipal
    ///   </para>
    ///   <para>
    ///   Guidelines:  Do not attempt to contact an external rolestore from within the constructor,
    ///   rather, construct a roles collection from an XML-blob or other cached
    ///   </para>
    /// </remarks>
    [Serializable]
    public class TFPrincipal : MarshalByRefObject, ITFPrincipal
    {
        /// <summary>
        /// Stays null until Roles is first read or assigned, so ToString prints roles only once
        /// something has populated them.
        /// </summary>
        private ITFIdentity         _identity   = null;
        private StringCollection    _roles      = null;

        //-------------------------------------------------------------------------
        public TFPrincipal(ITFIdentity identity)
        {
            // Equals and GetHashCode call into Identity, so a principal must never hold a null
            // identity.
            if (identity == null)
                throw new ArgumentNullException("identity", "null identity passed to TFPrincipal");
                
            this._identity  = identity;
        }

        /// <summary>
        ///   Gets the 'main' identity for this principal. You can delegate several properties to this, 
        ///   such as EmployeeType.
        /// </summary>
        /// <value>An ITFIdentity identifying the person this principal is for.</value>
        public virtual ITFIdentity Identity
        {
            get
            {
                return this._identity;
            }
        }

        /// <summary>
        ///   Returns a string showing the loaded roles and the identity information
        /// </summary>
        public override string ToString() 
        {
            StringBuilder sb = new StringBuilder();
            if (_roles != null  && _roles.Count > 0) 
            {
                bool firstTime = true;
                sb.Append("Roles = {");
                foreach (String role in this._roles)
                {
                    if (firstTime == false)
                        sb.Append(", ");

                    firstTime = false;
                    sb.Append(role);
                }
                sb.AppendLine("}");
            }
            if (Identity != null)
                sb.Append(Identity.ToString());

            return sb.ToString();
        }
        //-------------------------------------------------------------------------
        #region ITFPrincipalCore Members

        /// <summary>
        /// Gets the 'main' identity for this principal. You can delegate several properties to this, 
        ///   such as EmployeeType.
        /// </summary>
        /// <value>An ITFIdentity identifying the person this principal is for.</value>
        CoreInterfaces.ITFIdentityCore CoreInterfaces.ITFPrincipalCore.Identity
        {
            get
            {
                return this._identity;
            }
        }

        public virtual StringCollection Roles
        {
            get
            {
                //
                // create the roles store here so we can serialize it
                //
                if (this._roles == null)
                    this._roles = this.LoadRoles();

                return this._roles;
            }

            internal set
            {
                this._roles = value;
            }
        }

        #endregion


        //-------------------------------------------------------------------------
        protected virtual StringCollection LoadRoles()
        {
            // The base class has no role store and returns an empty list, so IsInRole answers
            // false for every plain role name.
            return new StringCollection();
        }

        //-------------------------------------------------------------------------
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            TFPrincipal other = (TFPrincipal) obj;
            // Two principals are equal when they are of the same runtime type and their identities
            // are equal; roles are not compared.
            return other.Identity.Equals(this.Identity);

        }
        //-------------------------------------------------------------------------
        public override int GetHashCode()
        {
            return this.Identity.GetHashCode();
        }

        //-------------------------------------------------------------------------
        #region IPrincipal Members

        /// <summary>
        ///   Gets the 'main' identity for this principal. You can delegate several properties to this, 
        ///   such as EmployeeType.
        /// </summary>
        /// <value>An ITFIdentity identifying the person this principal is for.</value>
        IIdentity IPrincipal.Identity
        {
            get
            {
                return this.Identity;
            }
        }

        //-------------------------------------------------------------------------
	    public virtual bool IsInRole(string role)
        {
            if (role == null)
                return false;
                
            // A role of the form "Thomlet.<id>" goes to IsEntitledToThomlet with the prefix
            // removed, e.g. "Thomlet.42" checks "42". It never falls back to the Roles list.
            if (role.StartsWith("Thomlet."))
                return this.IsEntitledToThomlet(role.Substring("Thomlet.".Length));

            // Reading Roles here can trigger LoadRoles on the first call.
            return this.Roles.Contains(role);
        }

        /// <summary>
        ///   Determines if the current user is entitled to a specific Thomlet
        /// </summary>
        /// <remarks>
        ///   <para>
        ///   The base implementation entitles the user to every Thomlet
        ///   </para>
        /// </remarks>
        /// <param name="thomletId"></param>
        /// <returns>True if the user is entitled to the Thomlet, otherwise false</returns>
        public virtual bool IsEntitledToThomlet(String thomletId)
        {
            // Subclasses override this to restrict access to particular Thomlets.
            return true;
        }

        #endregion
    }
}
