// Stand-in for the GALBERIX Connect web service, contact part: the IContact operations that
// TaldaVo.ConnectLink.Common calls (same SOAP actions and data contract names). Contacts are
// kept in memory under the ids the service gives them; the list can be filtered, sorted and paged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalberixConnect
{
    [ServiceContract]
    public interface IContact
    {
        [OperationContract]
        SimpleContact SaveContact(SimpleContact contact, AuthorizationToken token);

        [OperationContract]
        SimpleContact[] GetContactList(out int totalRecords, SimpleContactFilter filter, int pageIndex, int pageSize, ContactsImplSortableProperties sortBy, bool isAscending, AuthorizationToken token);
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleContact : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember] public string Address1;
        [DataMember] public string Address2;
        [DataMember] public string City;
        [DataMember] public string CompanyName;
        [DataMember] public int ContactID;
        [DataMember] public CustomerClasses CustomerClass;
        [DataMember] public string EmailAddress;
        [DataMember] public string Fax;
        [DataMember] public string FileAs;
        [DataMember] public string FirstName;
        [DataMember] public string LastName;
        [DataMember] public string MobilePhone;
        [DataMember] public string Phone;
        [DataMember] public string PhoneExtension;
        [DataMember] public string PostalCode;
        [DataMember] public string State;
        [DataMember] public string Title;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleContactFilter : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember] public string Address1;
        [DataMember] public string City;
        [DataMember] public string FileAs;
        [DataMember] public string Phone;
        [DataMember] public string State;
    }

    [DataContract(Name = "CustomerClasses", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Enums")]
    public enum CustomerClasses
    {
        [EnumMember] Residential = 1,
        [EnumMember] Commercial = 2
    }

    [DataContract(Name = "ContactsImpl.SortableProperties", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum ContactsImplSortableProperties
    {
        [EnumMember] NoSort, [EnumMember] LastName, [EnumMember] City, [EnumMember] State,
        [EnumMember] ZipCode, [EnumMember] CompanyName, [EnumMember] FileAs, [EnumMember] DateModified
    }

    public partial class ConnectServer : IContact
    {
        readonly List<SimpleContact> mContacts = new List<SimpleContact>();

        /// <summary>
        /// Saved contacts, in the order they were created.
        /// </summary>
        public IList<SimpleContact> Contacts
        {
            get { lock (mContacts) return mContacts.ToList(); }
        }

        /// <summary>
        /// Starts the service with the contact endpoint too, under the given base address
        /// (endpoints Account, File, Job and Contact; one host each, as in Start()).
        /// </summary>
        public void Start(string baseAddress)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 4 * 1024 * 1024 };
            binding.ReaderQuotas.MaxArrayLength = 4 * 1024 * 1024;
            foreach (var contract in new[] { typeof(IAccount), typeof(IFile), typeof(IJob), typeof(IContact) })
            {
                var host = new ServiceHost(this);
                host.AddServiceEndpoint(contract, binding, baseAddress + contract.Name.Substring(1));
                host.Open();
                mHosts.Add(host);
            }
        }

        public SimpleContact SaveContact(SimpleContact contact, AuthorizationToken token)
        {
            CheckToken(token);
            if (contact == null || (string.IsNullOrEmpty(contact.FirstName) && string.IsNullOrEmpty(contact.LastName) && string.IsNullOrEmpty(contact.CompanyName)))
                throw new FaultException("A contact needs a name or a company");
            if (string.IsNullOrEmpty(contact.FileAs))
                contact.FileAs = string.IsNullOrEmpty(contact.LastName) ? (contact.CompanyName ?? contact.FirstName) : contact.LastName + ", " + contact.FirstName;
            lock (mContacts)
            {
                if (contact.ContactID == 0)
                    contact.ContactID = mContacts.Count + 1;
                int index = mContacts.FindIndex(c => c.ContactID == contact.ContactID);
                if (index < 0 && contact.ContactID != mContacts.Count + 1)
                    throw new FaultException("Unknown contact " + contact.ContactID);
                if (index < 0) mContacts.Add(contact);
                else mContacts[index] = contact;
            }
            return contact;
        }

        public SimpleContact[] GetContactList(out int totalRecords, SimpleContactFilter filter, int pageIndex, int pageSize, ContactsImplSortableProperties sortBy, bool isAscending, AuthorizationToken token)
        {
            CheckToken(token);
            Func<string, string, bool> matches = (value, wanted) => string.IsNullOrEmpty(wanted) || (value ?? "").IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
            List<SimpleContact> found;
            lock (mContacts)
                found = mContacts.Where(c => filter == null || (matches(c.Address1, filter.Address1) && matches(c.City, filter.City) &&
                                                                matches(c.FileAs, filter.FileAs) && matches(c.Phone, filter.Phone) && matches(c.State, filter.State))).ToList();
            Func<SimpleContact, string> key;
            switch (sortBy)
            {
                case ContactsImplSortableProperties.LastName: key = c => c.LastName; break;
                case ContactsImplSortableProperties.City: key = c => c.City; break;
                case ContactsImplSortableProperties.State: key = c => c.State; break;
                case ContactsImplSortableProperties.ZipCode: key = c => c.PostalCode; break;
                case ContactsImplSortableProperties.CompanyName: key = c => c.CompanyName; break;
                case ContactsImplSortableProperties.FileAs: key = c => c.FileAs; break;
                default: key = null; break;
            }
            if (key != null)
                found = (isAscending ? found.OrderBy(key, StringComparer.OrdinalIgnoreCase) : found.OrderByDescending(key, StringComparer.OrdinalIgnoreCase)).ToList();
            totalRecords = found.Count;
            return found.Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize > 0 ? pageSize : int.MaxValue).ToArray();
        }
    }
}
