// Readable classes stand under the names their callers use.
global using Quatezo_LF = global::ContentInfo;
global using Quatezo_NF = global::ContentInfoContainer;
global using Quatezo_SF = global::X509AttributeSet;
global using Quatezo_TF = global::X509Attribute;
global using Quatezo_UF = global::AttributeValueContainer;
global using Quatezo_RF = global::AlgorithmIdentifier;
global using Quatezo_KF = global::Quatezo.Security.Certificates.SubjectInfoRequest;
global using Quatezo_XE = global::Quatezo.Security.Cms.SetOfSignerAttributes;
global using Quatezo_WE = global::Quatezo.Security.Cms.SignerAttribute;
