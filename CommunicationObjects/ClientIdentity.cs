/*
 * Two plain identity holders: ClientIdentity pairs a name with an instance number and compares by
 * value, so it can serve as a hash key, while ClientGuids just carries two Guids.
 */
using System;

namespace CommunicationObjects
{
    public class ClientIdentity
    {
        public string ClientName = null;
        public int ClientInstanceNumber = 0;

        public ClientIdentity(string clientName, int clientInstanceNumber)
        {
            this.ClientName = clientName;
            this.ClientInstanceNumber = clientInstanceNumber;
        }

        public override int GetHashCode()
        {
            // A null name with instance 0 hashes to 0; otherwise a null name counts as an empty
            // string, so hashing never throws.
            if (ClientName == null && ClientInstanceNumber == 0)
                return 0;
            else
                return ((ClientName ?? string.Empty).GetHashCode() + ClientInstanceNumber.GetHashCode()).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ClientIdentity other = obj as ClientIdentity;
            if (other == null)
                return false;
            // String == is ordinal and case-sensitive, and two null names match, which agrees with
            // GetHashCode.
            return this.ClientName == other.ClientName && this.ClientInstanceNumber == other.ClientInstanceNumber;
        }
    }

    public class ClientGuids
    {
        public Guid ClientId = Guid.Empty;
        public Guid FocusLockId = Guid.Empty;

        public ClientGuids(Guid clientId, Guid focusLockId)
        {
            this.ClientId = clientId;
            this.FocusLockId = focusLockId;
        }
    }
}
