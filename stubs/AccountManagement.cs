// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have: only the members that the
// site calls, answered from the sample directory in directory.xml (copied beside the site's assemblies in bin/)
// instead of from a domain controller.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement {

    public enum ContextType { Domain = 1 }

    public class PrincipalContext {

        internal XElement Domain;

        public PrincipalContext(ContextType contextType, string name) {

            string _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "directory.xml");
            Domain = XDocument.Load(_file).Root.Elements("domain").FirstOrDefault(o => string.Equals((string)o.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            if (Domain == null) {
                throw new InvalidOperationException(string.Format("The server could not be contacted for domain '{0}'.", name));
            }

            ContextType = contextType;
            Name = name;

        }

        public ContextType ContextType { get; private set; }

        public string Name { get; private set; }

        public string ConnectedServer {
            get { return (string)Domain.Attribute("server"); }
        }

        internal IEnumerable<Principal> All() {
            return Domain.Elements().Select(o => o.Name == "user" ? (Principal)new UserPrincipal(this, o) : new GroupPrincipal(this, o));
        }

        internal Principal Find(string identity) {
            // This matches only the account name after any backslash, ignoring case, whereas the
            // library's FindByIdentity also accepts other identity forms such as a distinguished
            // name or SID.
            return All().FirstOrDefault(o => string.Equals(o.SamAccountName, identity.Substring(identity.IndexOf('\\') + 1), StringComparison.OrdinalIgnoreCase));
        }

    }

    public class Principal {

        internal XElement Entry;

        internal Principal(PrincipalContext context, string samAccountName, XElement entry) {
            Context = context;
            SamAccountName = samAccountName;
            Entry = entry;
        }

        public PrincipalContext Context { get; private set; }

        public string SamAccountName { get; private set; }

        /// <summary>
        /// Name always equals SamAccountName in this stub, whereas in the library it is a separate
        /// directory attribute that can differ.
        /// </summary>
        public string Name {
            get { return SamAccountName; }
        }

        public string DistinguishedName {
            get { return string.Format("CN={0},{1}", Name, Context.Domain.Attribute("dn").Value); }
        }

        public IEnumerable<Principal> GetGroups() {
            return GetGroups(Context);
        }

        public IEnumerable<Principal> GetGroups(PrincipalContext context) {
            return context.All().OfType<GroupPrincipal>().Where(IsMemberOf).ToList();
        }

        public bool IsMemberOf(GroupPrincipal group) {
            return group.GetMembers().Any(o => o.Name == Name);
        }

        public override string ToString() {
            return Name;
        }

    }

    public class UserPrincipal : Principal {

        internal UserPrincipal(PrincipalContext context, XElement entry) : base(context, (string)entry.Attribute("name"), entry) { }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue) {
            return context.Find(identityValue) as UserPrincipal;
        }

    }

    public class GroupPrincipal : Principal {

        public GroupPrincipal(PrincipalContext context, string samAccountName) : base(context, samAccountName, null) { }

        internal GroupPrincipal(PrincipalContext context, XElement entry) : base(context, (string)entry.Attribute("name"), entry) {
            IsSecurityGroup = (bool?)entry.Attribute("security") ?? false;
        }

        public bool? IsSecurityGroup { get; set; }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) {
            return context.Find(identityValue) as GroupPrincipal;
        }

        public IEnumerable<Principal> GetMembers() {
            return ((string)Entry.Attribute("members") ?? "").Split(',').Select(o => Context.Find(o)).Where(o => o != null).ToList();
        }

        public IEnumerable<Principal> GetMembers(bool recursive) {

            if (!recursive) {
                return GetMembers();
            }

            return GetMembers().SelectMany(o => o is GroupPrincipal ? ((GroupPrincipal)o).GetMembers(true) : new[] { o }).GroupBy(o => o.Name).Select(o => o.First()).ToList();

        }

    }

    public class PrincipalSearcher {

        private Principal _queryFilter;

        public PrincipalSearcher(Principal queryFilter) {
            _queryFilter = queryFilter;
        }

        public IEnumerable<Principal> FindAll() {

            Regex _name = new Regex("^" + Regex.Escape(_queryFilter.SamAccountName).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
            GroupPrincipal _group = _queryFilter as GroupPrincipal;

            return _queryFilter.Context.All().Where(o => o.GetType() == _queryFilter.GetType() && _name.IsMatch(o.SamAccountName) && (_group == null || _group.IsSecurityGroup == null || _group.IsSecurityGroup == ((GroupPrincipal)o).IsSecurityGroup)).ToList();

        }

    }

}
