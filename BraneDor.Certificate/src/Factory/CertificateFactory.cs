/*
 * Creates ICertificateInfo handlers whose type and assembly come from the certificate entry
 * currently selected in CertificateConfig, and can load certificate bytes or a file into them. The
 * selection is static and shared: SetCertificate and SetDefaultCertificate change it for all later
 * calls, while the Guid overloads switch it under a lock, create the instance and switch back.
 * Byte and file overloads first create the instance and then call Load; file overloads also set
 * FilePath before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BraneDor.Factory;
using BraneDor.Extensions;

namespace BraneDor.Certificate.Factory
{
    public class CertificateFactory : FactoryBase<ICertificateInfo>
    {
        /// <summary>
        /// Guards the temporary switch in NewInstance(Guid); the overloads without an id and
        /// SetCertificate don't take this lock, so they can observe the switched selection.
        /// </summary>
        private static readonly object selectionLock = new object();

        #region Public Properties

        public static Guid DefaultCertificateId
        {
            get { return CertificateConfig.DefaultId; }
        }

        public static KeyValuePair<Guid, string> CurrentCertificate
        {
            get
            {
                return new KeyValuePair<Guid, string>(Guid.Parse(CertificateConfig.Configuration.Id), CertificateConfig.Configuration.Type);
            }
        }

        public static Dictionary<Guid, string> CertificateCollection
        {
            get
            {
                return CertificateConfig.Collection;
            }
        }

        #endregion

        #region Public Methods

        public static void SetCertificate(Guid certId)
        {
            CertificateConfig.SetConfiguration(certId);
        }

        public static void SetDefaultCertificate()
        {
            CertificateConfig.SetConfiguration(CertificateConfig.DefaultId);
        }

        public static ICertificateInfo NewInstance()
        {
            // Reads the selected entry twice; throws NullReferenceException when nothing is
            // selected and no entry matches the default id.
            return NewInstance(CertificateConfig.Configuration.Type, CertificateConfig.Configuration.Assembly);
        }

        public static ICertificateInfo NewInstance(byte[] rawData)
        {
            ICertificateInfo o = NewInstance();
            o.Load(rawData);
            return o;
        }

        public static ICertificateInfo NewInstance(Guid certId)
        {
            // Selects the requested handler only for this call; finally restores the handler
            // selected before it even if creation throws.
            lock (selectionLock)
            {
                Guid previousId;
                // Configuration?.Id is null when no entry matches; TryParse then fails, and the
                // default id is restored instead.
                if (!Guid.TryParse(CertificateConfig.Configuration?.Id, out previousId))
                    previousId = CertificateConfig.DefaultId;
                try
                {
                    // Shared static selection, so calls through this overload are serialised by the lock.
                    CertificateConfig.SetConfiguration(certId);
                    return NewInstance();
                }
                finally
                {
                    CertificateConfig.SetConfiguration(previousId);
                }
            }
        }

        public static ICertificateInfo NewInstance(byte[] rawData, Guid certId)
        {
            ICertificateInfo o = NewInstance(certId);
            o.Load(rawData);
            return o;
        }

        public static ICertificateInfo NewInstance(FileInfo value)
        {
            byte[] buffer = value.ReadAllBytes();
            ICertificateInfo o = NewInstance();
            // FilePath is set before Load, so an implementation that reads it while loading sees
            // the file's full path.
            o.FilePath = value.FullName;
            o.Load(buffer);
            return o;
        }

        /// <summary>
        /// Same as the single-argument file overload, but the handler is chosen by certId and then
        /// reset to the one selected before.
        /// </summary>
        public static ICertificateInfo NewInstance(FileInfo value, Guid certId)
        {
            byte[] buffer = value.ReadAllBytes();
            ICertificateInfo o = NewInstance(certId);
            o.FilePath = value.FullName;
            o.Load(buffer);
            return o;
        }

        #endregion
    }
}
