namespace MailClient.ZaltaVikLicensing {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum LicenseCreatingResult {
        
        Success,
        
        ServerError,
        
        ArgumentError,
        
        InternalError,
        
        MissingRequiredFieldError,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum LicenseDeactivationResult {
        
        Success,
        
        ActivationNotFound,
        
        MissingRequiredFields,
        
        InternalError,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum RetrieveLicenseResult {
        
        Success,
        
        LicenseNotFound,
        
        MissingRequiredFields,
        
        InternalError,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum LicenseActivationResult {
        
        Success,
        
        InvalidActivationKey,
        
        MissingRequiredFields,
        
        MaxUsersReached,
        
        InternalError,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum LicenseType {
        
        Normal,
        
        NormalWithLifetimeUpdates,
        
        Free,
        
        NotForResale,
        
        Unknown,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ProcessOrderNotificationResult {
        
        Success,
        
        SubjectNotFound,
        
        MissingRequiredFields,
        
        InternalError,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4918")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum LicenseOrderPairingResult {
        
        Success,
        
        SubjectNotFound,
        
        MissingRequiredFields,
        
        InternalError,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void CreateLicense2CompletedEventHandler(object sender, CreateLicense2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void CreateLicense3CompletedEventHandler(object sender, CreateLicense3CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void ActivateLicenseCompletedEventHandler(object sender, ActivateLicenseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void RetrieveLicenseCompletedEventHandler(object sender, RetrieveLicenseCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void RetrieveLicenseExCompletedEventHandler(object sender, RetrieveLicenseExCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void DeactivateLicenseCompletedEventHandler(object sender, DeactivateLicenseCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void ActivateLicenseExCompletedEventHandler(object sender, ActivateLicenseExCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void CreateLicenseCompletedEventHandler(object sender, CreateLicenseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void RegenerateLicenseCompletedEventHandler(object sender, RegenerateLicenseCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void ProcessOrderNotificationCompletedEventHandler(object sender, ProcessOrderNotificationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4918")]
    public delegate void PairLicenseOrderInfoCompletedEventHandler(object sender, PairLicenseOrderInfoCompletedEventArgs e);
}
