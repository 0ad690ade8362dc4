namespace UploadService.Services.Galberix {
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ContactsImpl.SortableProperties", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum ContactsImplSortableProperties : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSort = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LastName = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        City = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        State = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipCode = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyName = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FileAs = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateModified = 7,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CurrentUserImpl.UserStatuses", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum CurrentUserImplUserStatuses : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Successful = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LockedOut = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Deactivated = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JobCodeExpired = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccountIssue = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyAccessCancelled = 6,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CustomerClasses", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Enums")]
    public enum CustomerClasses : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Residential = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Commercial = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="JobImpl.SortableProperties", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum JobImplSortableProperties : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSort = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JobName = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CustomerName = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        City = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        State = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZipCode = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JobDate = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Address1 = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NumberOfViews = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Priority = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LastAnonymousViewDate = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateModified = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateCreated = 12,
    }
}
