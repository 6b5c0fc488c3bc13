using BraneDor.Factory;
using System;
using System.Collections.Generic;
using System.IO;

namespace BraneDor.SignaturePolicy.Factory
{
    /// <summary>
    /// Factory for ISignaturePolicy
    /// </summary>
    public class SignaturePolicyFactory : FactoryBase<ISignaturePolicy>
    {
        /// <summary>
        /// ID for default sign policy setting
        /// </summary>
        public static Guid DefaultSignaturePolicyId
        {
            // Parsed from the app setting on each access.
            get { return SignaturePolicyConfig.DefaultId; }
        }
        /// <summary>
        /// Current sign policy setting
        /// </summary>
        public static KeyValuePair<Guid, string> CurrentSignaturePolicy
        {
            // Throws a null reference if neither the current nor the default policy exists in the
            // configuration.
            get { return new KeyValuePair<Guid, string>(Guid.Parse(SignaturePolicyConfig.Configuration.Id), SignaturePolicyConfig.Configuration.Type); }
        }
        /// <summary>
        /// All sign policies
        /// </summary>
        public static Dictionary<Guid, string> SignaturePolicyCollection
        {
            get { return SignaturePolicyConfig.Collection; }
        }
        /// <summary>
        /// Change global sign policy setting from config file
        /// </summary>
        /// <param name="policyId"></param>
        public static void SetSignaturePolicy(Guid policyId)
        {
            // The choice is global to the process, so it affects every factory call on every
            // thread afterwards.
            SignaturePolicyConfig.SetConfiguration(policyId);
        }
        /// <summary>
        /// Reset global sign policy setting for default initialization
        /// </summary>
        public static void SetDefaultSignaturePolicy()
        {
            // Choosing the default id clears any earlier choice.
            SignaturePolicyConfig.SetConfiguration(SignaturePolicyConfig.DefaultId);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(DirectoryInfo baseDirectory)
        {
            // The type and assembly come from whichever policy is active at the moment of the
            // call.
            return NewInstance(SignaturePolicyConfig.Configuration.Type, SignaturePolicyConfig.Configuration.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.Type, SignaturePolicyConfig.Configuration.Assembly);
        }
        /// <summary>
        /// Create an instance of the type from the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="policyId"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(Guid policyId)
        {
            // The requested policy is active only during this call; the finally block restores the
            // policy active before it even when creation throws.
            Guid previousId;
            if (!Guid.TryParse(SignaturePolicyConfig.Configuration?.Id, out previousId))
                previousId = SignaturePolicyConfig.DefaultId;
            try
            {
                SignaturePolicyConfig.SetConfiguration(policyId);

                // Creation runs while the requested policy is the active one.
                return NewInstance();
            }
            finally
            {
                SignaturePolicyConfig.SetConfiguration(previousId);
            }
        }

        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(DirectoryInfo baseDirectory, string xml)
        {
            // The second NewInstance is the policy's own method applied to the xml, creating a
            // policy from it.
            return NewInstance(baseDirectory).NewInstance(xml);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(string xml)
        {
            return NewInstance().NewInstance(xml);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="policyId"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(string xml, Guid policyId)
        {
            // The given policy stays active while the xml is read, so factory calls made while
            // reading it use that policy; the policy active before is restored afterwards.
            Guid previousId;
            if (!Guid.TryParse(SignaturePolicyConfig.Configuration?.Id, out previousId))
                previousId = SignaturePolicyConfig.DefaultId;
            try
            {
                SignaturePolicyConfig.SetConfiguration(policyId);

                return NewInstance().NewInstance(xml);
            }
            finally
            {
                SignaturePolicyConfig.SetConfiguration(previousId);
            }
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(byte[] file)
        {
            // The bytes are decoded as UTF-8; a leading byte-order mark stays in the string as a
            // character.
            return NewInstance(System.Text.Encoding.UTF8.GetString(file));
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="file"></param>
        /// <param name="policyId"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(byte[] file, Guid policyId)
        {
            return NewInstance(System.Text.Encoding.UTF8.GetString(file), policyId);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(FileInfo file)
        {
            // Reads the whole file into memory.
            return NewInstance(File.ReadAllBytes(file.FullName));
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignaturePolicy"/>
        /// </summary>
        /// <param name="file"></param>
        /// <param name="policyId"></param>
        /// <returns></returns>
        public static ISignaturePolicy NewInstance(FileInfo file, Guid policyId)
        {
            // The policy id is passed through to the string overload, which switches the active
            // policy while the xml is read.
            return NewInstance(File.ReadAllBytes(file.FullName), policyId);
        }
    }

    /// <summary>
    /// Factory for ISignPolicyInfo
    /// </summary>
    public class SignPolicyInfoFactory : FactoryBase<ISignPolicyInfo>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyInfo"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ISignPolicyInfo NewInstance(DirectoryInfo baseDirectory)
        {
            // Every part factory below reads the active policy at the moment of the call, so parts
            // created after a policy switch come from the new policy's types.
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyInfoConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyInfoConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyInfo"/>
        /// </summary>
        /// <returns></returns>
        public static ISignPolicyInfo NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyInfoConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyInfoConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISignPolicyDigest
    /// </summary>
    public class SignPolicyDigestFactory : FactoryBase<ISignPolicyDigest>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyDigest"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ISignPolicyDigest NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyDigestConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyDigestConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyDigest"/>
        /// </summary>
        /// <returns></returns>
        public static ISignPolicyDigest NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyDigestConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyDigestConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISignPolicyIdentifier
    /// </summary>
    public class SignPolicyIdentifierFactory : FactoryBase<ISignPolicyIdentifier>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyIdentifier"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ISignPolicyIdentifier NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyIdentifierConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyIdentifierConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignPolicyIdentifier"/>
        /// </summary>
        /// <returns></returns>
        public static ISignPolicyIdentifier NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignPolicyIdentifierConfig.Type, SignaturePolicyConfig.Configuration.SignPolicyIdentifierConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISignatureLabel
    /// </summary>
    public class SignatureLabelFactory : FactoryBase<ISignatureLabel>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignatureLabel"/>
        /// </summary>
        /// <returns></returns>
        public static ISignatureLabel NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignatureLabelConfig.Type, SignaturePolicyConfig.Configuration.SignatureLabelConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISignatureLabelLine
    /// </summary>
    public class SignatureLabelLineFactory : FactoryBase<ISignatureLabelLine>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignatureLabelLine"/>
        /// </summary>
        /// <returns></returns>
        public static ISignatureLabelLine NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignatureLabelLineConfig.Type, SignaturePolicyConfig.Configuration.SignatureLabelLineConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISignatureLabelBlock
    /// </summary>
    public class SignatureLabelBlockFactory : FactoryBase<ISignatureLabelBlock>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISignatureLabelBlock"/>
        /// </summary>
        /// <returns></returns>
        public static ISignatureLabelBlock NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignatureLabelBlockConfig.Type, SignaturePolicyConfig.Configuration.SignatureLabelBlockConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ISigner
    /// </summary>
    public class SignerFactory : FactoryBase<ISigner>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISigner"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ISigner NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignerConfig.Type, SignaturePolicyConfig.Configuration.SignerConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISigner"/>
        /// </summary>
        /// <returns></returns>
        public static ISigner NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.SignerConfig.Type, SignaturePolicyConfig.Configuration.SignerConfig.Assembly);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ISigner"/>
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ISigner NewInstance(string id)
        {
            // The signer type comes from the active policy.
            var value = NewInstance();

            // The id is set after creation, so it is the only field this overload fills in.
            value.Id = id;

            return value;
        }
    }

    /// <summary>
    /// Factory for ICommitment
    /// </summary>
    public class CommitmentFactory : FactoryBase<ICommitment>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ICommitment"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ICommitment NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.CommitmentConfig.Type, SignaturePolicyConfig.Configuration.CommitmentConfig.Assembly, baseDirectory);
        }

        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ICommitment"/>
        /// </summary>
        /// <returns></returns>
        public static ICommitment NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.CommitmentConfig.Type, SignaturePolicyConfig.Configuration.CommitmentConfig.Assembly);
        }

        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ICommitment"/>
        /// </summary>
        /// <param name="text"></param>
        /// <param name="semantic"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        public static ICommitment NewInstance(string text, string semantic, string email)
        {
            // Builds the same object as CommitmentCollection.Add but does not add it to any
            // collection.
            var o = NewInstance();

            o.Text = text;

            o.Semantic = semantic;

            o.Email = email;

            return o;
        }
    }

    /// <summary>
    /// Factory for ICommitmentItem
    /// </summary>
    public class CommitmentItemFactory : FactoryBase<ICommitmentItem>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ICommitmentItem"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ICommitmentItem NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.CommitmentItemConfig.Type, SignaturePolicyConfig.Configuration.CommitmentItemConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ICommitmentItem"/>
        /// </summary>
        /// <returns></returns>
        public static ICommitmentItem NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.CommitmentItemConfig.Type, SignaturePolicyConfig.Configuration.CommitmentItemConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for ITimingAndSequence
    /// </summary>
    public class TimingAndSequenceFactory : FactoryBase<ITimingAndSequence>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ITimingAndSequence"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static ITimingAndSequence NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.TimingAndSequenceConfig.Type, SignaturePolicyConfig.Configuration.TimingAndSequenceConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="ITimingAndSequence"/>
        /// </summary>
        /// <returns></returns>
        public static ITimingAndSequence NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.TimingAndSequenceConfig.Type, SignaturePolicyConfig.Configuration.TimingAndSequenceConfig.Assembly);
        }
    }

    /// <summary>
    /// Factory for IRelation
    /// </summary>
    public class RelationFactory : FactoryBase<IRelation>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IRelation"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static IRelation NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.RelationConfig.Type, SignaturePolicyConfig.Configuration.RelationConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IRelation"/>
        /// </summary>
        /// <returns></returns>
        public static IRelation NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.RelationConfig.Type, SignaturePolicyConfig.Configuration.RelationConfig.Assembly);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IRelation"/>
        /// </summary>
        /// <param name="policyId"></param>
        /// <returns></returns>
        public static IRelation NewInstance(Guid policyId)
        {
            // Like the policy factory, the given policy is active only during this call and the
            // policy active before is restored afterwards.
            Guid previousId;
            if (!Guid.TryParse(SignaturePolicyConfig.Configuration?.Id, out previousId))
                previousId = SignaturePolicyConfig.DefaultId;
            try
            {
                SignaturePolicyConfig.SetConfiguration(policyId);

                return NewInstance();
            }
            finally
            {
                SignaturePolicyConfig.SetConfiguration(previousId);
            }
        }
    }

    /// <summary>
    /// Factory for IAbsoluteInfo
    /// </summary>
    public class AbsoluteInfoFactory : FactoryBase<IAbsoluteInfo>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IAbsoluteInfo"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static IAbsoluteInfo NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.AbsoluteInfoConfig.Type, SignaturePolicyConfig.Configuration.AbsoluteInfoConfig.Assembly, baseDirectory);
        }

        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IAbsoluteInfo"/>
        /// </summary>
        /// <returns></returns>
        public static IAbsoluteInfo NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.AbsoluteInfoConfig.Type, SignaturePolicyConfig.Configuration.AbsoluteInfoConfig.Assembly);
        }

        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IAbsoluteInfo"/>
        /// </summary>
        /// <param name="notBefore"></param>
        /// <param name="notAfter"></param>
        /// <returns></returns>
        public static IAbsoluteInfo NewInstance(DateTime notBefore, DateTime notAfter)
        {
            // The dates are stored as given; nothing here checks that notBefore comes before
            // notAfter.
            var o = NewInstance();

            o.NotBefore = notBefore;

            o.NotAfter = notAfter;

            return o;
        }
    }

    /// <summary>
    /// Factory for IMaxDelta
    /// </summary>
    public class MaxDeltaFactory : FactoryBase<IMaxDelta>
    {
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IMaxDelta"/>
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        public static IMaxDelta NewInstance(DirectoryInfo baseDirectory)
        {
            return NewInstance(SignaturePolicyConfig.Configuration.MaxDeltaConfig.Type, SignaturePolicyConfig.Configuration.MaxDeltaConfig.Assembly, baseDirectory);
        }
        /// <summary>
        /// Create an instance of the type that specified in the configuration policy <see cref="IMaxDelta"/>
        /// </summary>
        /// <returns></returns>
        public static IMaxDelta NewInstance()
        {
            return NewInstance(SignaturePolicyConfig.Configuration.MaxDeltaConfig.Type, SignaturePolicyConfig.Configuration.MaxDeltaConfig.Assembly);
        }
    }
}
