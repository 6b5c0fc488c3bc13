/*
 * Exercises the signature policy repository and the database list kept in IBraneDor.dll.config.
 * The constructor saves the config text, points the first DataBase entry's connection string at a
 * SQLite file in a fresh temp folder, and reloads the factory so every store made in a test writes
 * there. Dispose writes the saved text back, reloads, and deletes the folder. The tests change a
 * shared file on disk and static factory state, so they depend on this setup and teardown running
 * around each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BraneDor.Factory;
using BraneDor.Repository.Configuration;
using BraneDor.Repository.Database;
using BraneDor.Repository.Factory;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using BraneDor.SignaturePolicyStorage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The policy store and the database selection. The default database of the configuration is
    /// pointed, for each test, at a SQLite file of its own; the configuration is put back after.
    /// </summary>
    public class PolicyStoreTests : IDisposable
    {
        /// <summary>
        /// The key CurrentRepository is expected to have once the default database is restored; two
        /// tests assert against it.
        /// </summary>
        private static readonly Guid StoreId = new Guid("3c8e5f21-9b47-4d0a-a6e2-71f4c0d9b5e3");
        /// <summary>
        /// Read in the field initializer, before the constructor rewrites the file, so Dispose can
        /// put the original text back.
        /// </summary>
        private readonly string _original = File.ReadAllText(ConfigFile);
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public PolicyStoreTests()
        {
            var document = XDocument.Parse(_original);
            // Only the first DataBase element under DataBases is repointed; the others keep their
            // connection strings.
            document.Root.Element("DataBases").Element("DataBase").SetAttributeValue("connectionString", "Data Source=" + DataBaseFile);
            document.Save(ConfigFile);
            // The reload comes before SetDefaultRepository so the default store is chosen from the
            // rewritten file.
            RepositoryFactory.ReloadConfiguration();
            RepositoryFactory.SetDefaultRepository();
        }

        public void Dispose()
        {
            File.WriteAllText(ConfigFile, _original);
            RepositoryFactory.ReloadConfiguration();
            RepositoryFactory.SetDefaultRepository();
            Directory.Delete(_folder, true);
        }

        private static string ConfigFile
        {
            // Constructor and Dispose both resolve the path through the same map loader, so they
            // read and write the same file.
            get { return BraneDorConfiguration.LoadExeConfigurationFileMap("IBraneDor.dll.config").ExeConfigFilename; }
        }

        private string DataBaseFile
        {
            get { return Path.Combine(_folder, "Policies.db"); }
        }

        /// <summary>
        /// Type and Assembly name the repository class to load. RepositoryCollection reports Type
        /// for the id, and NewInstance yields a SQLiteDatabase for it.
        /// </summary>
        private static DataBaseElement Entry(Guid id, string name, string connectionString)
        {
            return new DataBaseElement { Id = id.ToString(), Name = name, ConnectionString = connectionString, Type = "SQLiteDatabase", Assembly = "BraneDor.Repository.dll" };
        }

        [Fact]
        public void PoliciesAreStoredFoundEditedAndRemoved()
        {
            var demo = SignaturePolicyRepository.GetDefaulSignaturePolicy();
            var sample = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);
            var store = new SignaturePolicyRepository();
            // Add returns the new row's key, and a second Add returns a larger one.
            var id = store.Add(demo);
            Assert.True(store.Add(sample) > id);
            Assert.True(File.Exists(DataBaseFile));

            // Read back by another store on the same file, listed as the licence window lists them.
            var again = new SignaturePolicyRepository();
            // Enumerating the store yields the policies in insertion order, demo first.
            Assert.Equal(new[] { demo.Id, sample.Id }, again.Where(p => p != null).Select(p => p.Id));
            var stored = again.Find((int)id);
            Assert.Equal(demo.GetHash(), stored.GetHash());
            // SignaturePolicyHash of a policy equals its own GetHash.
            Assert.Equal(demo.GetHash(), again.SignaturePolicyHash(demo));
            Assert.Equal("Політика «Демо Підпис»", stored.Name);
            Assert.Equal("ТОВ «Демо Видавець»", stored.PolicyIssuerName);
            var signer = stored.SignerCollection.Single();
            Assert.Equal(ESignPolicyRole.PS, signer.Role);
            Assert.StartsWith("Авторство контента", signer.CommitmentCollection.Single().Semantic);
            var label = stored.LabelCollection.Single();
            Assert.Equal(6, label.Lines.Count());
            Assert.Equal(44, label.Location.RightUpperY);

            stored.Name = "Договір";
            // Edit updates the stored row in place; a new store then finds the changed name by
            // Guid while the sample is untouched.
            again.Edit(stored);
            Assert.Equal("Договір", new SignaturePolicyRepository().Find(demo.Id).Name);
            Assert.Equal(sample.GetHash(), again.Find(sample.Id).GetHash());

            // Removal works by Guid or by policy object, after which FindAll is empty.
            again.Remove(demo.Id);
            Assert.Null(new SignaturePolicyRepository().Find(demo.Id));
            again.Remove(sample);
            Assert.Empty(new SignaturePolicyRepository().FindAll());
        }

        [Fact]
        public void PolicyFilesAreExportedAndImported()
        {
            var sample = SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml);
            var store = new SignaturePolicyRepository();
            store.Add(sample);
            var file = new FileInfo(Path.Combine(_folder, "policy.xml"));

            store.Save(file, sample.Id);
            // Exporting an id the store does not hold throws.
            Assert.Throws<Exception>(() => store.Save(file, Guid.NewGuid()));
            // Loading the file back into the store that already holds this policy throws.
            Assert.Throws<Exception>(() => store.Load(file));

            // Into another store, given by its connection string.
            var other = new SignaturePolicyRepository("Data Source=" + Path.Combine(_folder, "Other.db"));
            Assert.Equal(sample.GetHash(), other.Load(file).GetHash());
            Assert.Equal(sample.GetHash(), other.Find(sample.Id).GetHash());
            Assert.True(File.Exists(Path.Combine(_folder, "Other.db")));
        }

        [Fact]
        public void StoredOneReadsAsTheSamplePolicy()
        {
            var store = new SignaturePolicyRepository();
            // The row is written straight through the data context with "1" as its XML text,
            // bypassing Add.
            var entity = store.DataContext.SignaturePolicyRepository.Create();
            entity.SignaturePolicyId = Guid.NewGuid();
            entity.SignaturePolicyXml = "1";
            store.DataContext.SignaturePolicyRepository.Add(entity);
            store.SaveChanges();

            // Find on that Guid still has to yield a policy that passes every sample check.
            SignaturePolicyTests.AssertSample(new SignaturePolicyRepository().Find(entity.SignaturePolicyId));
        }

        [Fact]
        public void DataBasesAreAddedEditedAndRemovedInTheConfiguration()
        {
            var id = Guid.NewGuid();
            var count = RepositoryFactory.DataBaseCollection.Count();
            RepositoryFactory.AddDataBase(Entry(id, "Архів", "Data Source=archive.db"));
            // The same GUID in upper case; after save and reload exactly one entry matches the id
            // as a Guid, so the case-only duplicate is not kept.
            RepositoryFactory.AddDataBase(Entry(new Guid(id.ToString().ToUpper()), "Двійник", "Data Source=twin.db"));
            RepositoryFactory.SaveDataBase();
            RepositoryFactory.ReloadConfiguration();
            Assert.Equal("Архів", RepositoryFactory.DataBaseCollection.Single(o => Guid.Parse(o.Id) == id).Name);
            Assert.Equal("SQLiteDatabase", RepositoryFactory.RepositoryCollection[id]);

            var archive = Path.Combine(_folder, "archive.db");
            RepositoryFactory.EditDataBase(Entry(id, "Архів 2", "Data Source=" + archive));
            RepositoryFactory.SaveDataBase();
            // Making the archive the default also leaves a SignaturePolicy app setting in the
            // config.
            RepositoryFactory.SaveDefaultDataBase(id);
            RepositoryFactory.ReloadConfiguration();
            Assert.Equal(id, RepositoryFactory.DefaultRepositoryId);
            Assert.Equal("Архів 2", RepositoryFactory.DataBaseCollection.Single(o => Guid.Parse(o.Id) == id).Name);
            Assert.NotNull(BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["SignaturePolicy"]);
            // With the edited entry as default, a new store writes to the archive path, which
            // creates the file.
            new SignaturePolicyRepository().Add(SignaturePolicyFactory.NewInstance(SignaturePolicyTests.SampleXml));
            Assert.True(File.Exists(archive));

            RepositoryFactory.RemoveDataBase(id);
            RepositoryFactory.SaveDataBase();
            // Setting the default back to StoreId returns CurrentRepository to the configured
            // store after reload.
            RepositoryFactory.SaveDefaultDataBase(StoreId);
            RepositoryFactory.ReloadConfiguration();
            Assert.Equal(count, RepositoryFactory.DataBaseCollection.Count());
            Assert.Equal(StoreId, RepositoryFactory.CurrentRepository.Key);
        }

        [Fact]
        public void NewInstanceExpandsTheRootDirectoryAndGoesBackToTheDefault()
        {
            var id = Guid.NewGuid();
            var folder = "BraneDor.Tests." + id.ToString("N");
            var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // %RootDirectory% in the connection string is expanded to the common application data
            // folder, and NewInstance creates the subfolder.
            RepositoryFactory.AddDataBase(Entry(id, "Root", "Data Source=%RootDirectory%/" + folder + "/Policies.db"));
            try
            {
                using (var database = RepositoryFactory.NewInstance(id))
                {
                    Assert.IsType<SQLiteDatabase>(database);
                    Assert.Equal("Data Source=" + root + "/" + folder + "/Policies.db", database.ConnectionString);
                    Assert.True(Directory.Exists(Path.Combine(root, folder)));
                }
            }
            finally
            {
                // The folder sits outside the test folder, so it is removed here even if an
                // assertion fails.
                Directory.Delete(Path.Combine(root, folder), true);
            }

            Assert.Equal(StoreId, RepositoryFactory.CurrentRepository.Key);
            // An id with no entry falls back to the default store's connection string.
            Assert.Equal("Data Source=" + DataBaseFile, RepositoryFactory.NewInstance(Guid.NewGuid()).ConnectionString);
            // The overload that takes type, assembly and connection string keeps %RootDirectory%
            // as written.
            Assert.Equal("Data Source=%RootDirectory%/x.db", RepositoryFactory.NewInstance("SQLiteDatabase", "BraneDor.Repository.dll", "Data Source=%RootDirectory%/x.db").ConnectionString);
        }
    }
}
