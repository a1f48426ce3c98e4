// Stand-in for the Java side of Spongycastle (org.spongycastle.*), the classes whose members a caller of
// the Org binding can reach through the stand-in JNI runtime: the constructors, setProvider,
// SignerInformationStore over a collection with getSigners, and CMSException. No signature checking:
// nothing managed can reach CMSSignedData, SignerInformation or a verifier.
using System.Collections.Generic;
using Android.Runtime;

namespace Spongycastle.StandIn
{
    [Register("org/spongycastle/cert/jcajce/JcaX509CertificateConverter")]
    public class JcaX509CertificateConverter
    {
        public string ProviderName { get; private set; }

        [Register("<init>", "()V", "")]
        public JcaX509CertificateConverter() { }

        [Register("setProvider", "(Ljava/lang/String;)Lorg/spongycastle/cert/jcajce/JcaX509CertificateConverter;", "")]
        public JcaX509CertificateConverter setProvider(string providerName)
        {
            ProviderName = providerName;
            return this;
        }
    }

    [Register("org/spongycastle/cms/DefaultCMSSignatureAlgorithmNameGenerator")]
    public class DefaultCMSSignatureAlgorithmNameGenerator
    {
        [Register("<init>", "()V", "")]
        public DefaultCMSSignatureAlgorithmNameGenerator() { }
    }

    [Register("org/spongycastle/operator/DefaultSignatureAlgorithmIdentifierFinder")]
    public class DefaultSignatureAlgorithmIdentifierFinder
    {
        [Register("<init>", "()V", "")]
        public DefaultSignatureAlgorithmIdentifierFinder() { }
    }

    [Register("org/spongycastle/operator/jcajce/JcaContentVerifierProviderBuilder")]
    public class JcaContentVerifierProviderBuilder
    {
        [Register("<init>", "()V", "")]
        public JcaContentVerifierProviderBuilder() { }
    }

    [Register("org/spongycastle/operator/jcajce/JcaDigestCalculatorProviderBuilder")]
    public class JcaDigestCalculatorProviderBuilder
    {
        [Register("<init>", "()V", "")]
        public JcaDigestCalculatorProviderBuilder() { }
    }

    /// <summary>Keeps its own copy of the signers it is given; getSigners hands out a new list.</summary>
    [Register("org/spongycastle/cms/SignerInformationStore")]
    public class SignerInformationStore
    {
        readonly List<object> signers;

        [Register("<init>", "(Ljava/util/Collection;)V", "")]
        public SignerInformationStore(List<object> signerInfos)
        {
            signers = new List<object>(signerInfos);
        }

        [Register("getSigners", "()Ljava/util/Collection;", "")]
        public List<object> getSigners() => new List<object>(signers);
    }

    [Register("org/spongycastle/cms/CMSException")]
    public class CMSException : Java.Lang.JavaThrowable
    {
        [Register("<init>", "(Ljava/lang/String;)V", "")]
        public CMSException(string msg) : base(msg, null) { }

        [Register("<init>", "(Ljava/lang/String;Ljava/lang/Exception;)V", "")]
        public CMSException(string msg, object e) : base(msg, e) { }
    }
}
