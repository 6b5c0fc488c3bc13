/*
 * Public entry point for choosing a configured signature implementation and creating signatures,
 * either empty or loaded from XML text, bytes or a file. Creation uses whichever entry
 * SignatureConfig currently selects. The Guid overloads select an entry, create the instance, and
 * then select the default entry again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BraneDor.Signature.Factory
{
    public class SignatureFactory : BraneDor.Factory.FactoryBase<ISignature>
    {
        public static Guid DefaultSignatureId
        {
            get { return SignatureConfig.DefaultId; }
        }

        public static KeyValuePair<Guid, string> CurrentSignature
        {
            get
            {
                return new KeyValuePair<Guid, string>(Guid.Parse(SignatureConfig.Configuration.Id),
                                                      SignatureConfig.Configuration.Type);
            }
        }

        public static Dictionary<Guid, string> SignatureCollection
        {
            get { return SignatureConfig.Collection; }
        }

        /// <summary>
        /// Changes the selection for every caller, including the component factories, until it is
        /// changed again.
        /// </summary>
        public static void SetSignature(Guid policyId)
        {
            SignatureConfig.SetConfiguration(policyId);
        }

        public static void SetDefaultSignature()
        {
            SignatureConfig.SetConfiguration(SignatureConfig.DefaultId);
        }

        public static ISignature NewInstance()
        {
            return NewInstance(SignatureConfig.Configuration.Type, SignatureConfig.Configuration.Assembly);
        }

        /// <summary>
        /// Retorna o tipo de assinatura, de acordo com o id informado
        /// </summary>
        /// <param name="typeId">Id da assinatura</param>
        /// <returns>Retorna a assinatura</returns>
        public static ISignature NewInstance(Guid typeId)
        {
            // After this call the default entry is selected, not whichever entry was selected
            // before. For example, SetSignature(A) followed by NewInstance(B) leaves the default
            // active. An unknown typeId stores a null selection, so the default type is created
            // instead.
            try
            {
                SignatureConfig.SetConfiguration(typeId);
                return NewInstance();
            }
            finally
            {
                SignatureConfig.SetConfiguration(SignatureConfig.DefaultId);
            }
        }

        /// <summary>
        /// Inicia uma nova assinatura e a valida de acordo com a configuração definida
        /// </summary>
        /// <param name="xml">Conteudo da assinatura</param>
        /// <returns>Retorna a assinatura</returns>
        public static ISignature NewInstance(string xml)
        {
            // Creates an instance of the selected type, then lets that instance build the
            // signature from the XML. The result is whatever the instance's NewInstance returns.
            return NewInstance().NewInstance(xml);
        }

        public static ISignature NewInstance(string xml, Guid policyId)
        {
            // The default is selected again as soon as NewInstance(policyId) returns, so the
            // instance's own NewInstance(xml) runs with the default selected.
            return NewInstance(policyId).NewInstance(xml);
        }

        public static ISignature NewInstance(byte[] file)
        {
            // The bytes are decoded as UTF-8, whatever encoding the XML declares.
            return NewInstance(Encoding.UTF8.GetString(file));
        }

        public static ISignature NewInstance(byte[] file, Guid policyId)
        {
            return NewInstance(Encoding.UTF8.GetString(file), policyId);
        }

        public static ISignature NewInstance(FileInfo file)
        {
            // Reads the whole file into memory before decoding it.
            return NewInstance(File.ReadAllBytes(file.FullName));
        }

        public static ISignature NewInstance(FileInfo file, Guid policyId)
        {
            return NewInstance(File.ReadAllBytes(file.FullName), policyId);
        }
    }
}
