using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BraneDor.Signature
{
    /// <summary>
    /// Classe que representa uma coleção de referências. 
    /// </summary>
    public class Manifest : IManifest
    {
        #region Constructors

        /// <summary>
        /// Construtor padrão que inicia uma lista de referências
        /// </summary>
        public Manifest()
        {
            References = new List<IReference>();
        }

        /// <summary>
        /// Cria um manifesto a partir de um nó XMLElement
        /// Este construtor permite a leitura de um arquivo XML assinado e suas referências
        /// </summary>
        /// <param name="manifest">Nó XmlElement que representa a coleção de referências</param>
        public Manifest(XmlNode manifest)
        {
            // A null node returns before References is assigned, so References stays null and
            // every other member of this instance throws on use.
            if (manifest == null) return;

            // Only direct children named exactly "Reference" are read; the match is on the
            // qualified name, so a prefixed element such as "ds:Reference" is skipped.
            References = (from n in manifest.ChildNodes.Cast<XmlNode>()
                          where n.Name.Equals("Reference")
                          select new Reference(n)).ToList<IReference>();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Determina se existe a referência pelo uri.
        /// </summary>
        /// <param name="uri">Uri do reference</param>
        /// <returns>Retorna true se a referência foi encontrada. Caso contrário false</returns>
        public bool ExistsReference(string uri)
        {
            return References.Any(r => r.Uri.Equals(uri));
        }

        /// <summary>
        /// Adiciona uma nova referência no manifesto. Se já existir uma referência com o uri informado, ela é retornada.
        /// </summary>
        /// <param name="uri">Uri da referência</param>
        /// <returns>Retorna o objeto Reference com o uri informado</returns>
        public IReference AddReference(string uri, string type, string digestAlgorithm, string digestValue)
        {
            // Duplicates are decided by Uri alone, so the type, digest method and digest value
            // passed here are ignored when the Uri already exists.
            if (ExistsReference(uri))
                return References.FirstOrDefault(r => r.Uri.Equals(uri));
            
            IReference reference = new Reference { Uri = uri, Type = type, DigestMethod = digestAlgorithm, DigestValue = digestValue };
            (References as List<IReference>).Add(reference);

            return reference;
        }

        /// <summary>
        /// Adiciona uma nova referência na coleção de referências do manifesto
        /// </summary>
        /// <param name="reference">Nova referência que será adicionada na coleção do manifesto</param>
        public void AddReference(IReference reference)
        {
            // Uniqueness by Uri is kept here, but AddRangeReference does not check it, so
            // duplicates can still enter through that path.
            if (!References.Any(r => r.Uri.Equals(reference.Uri)))
                (References as List<IReference>).Add(reference);
        }

        /// <summary>
        /// Adiciona uma nova lista de referência na coleção de referências do manifesto
        /// </summary>
        /// <param name="range">Nova lista de referências que será adicioanda na coleção de referências do manifesto</param>
        public void AddRangeReference(IEnumerable<IReference> range, bool clear = true)
        {
            // With clear set, the manifest ends up holding exactly the given range. Clearing first
            // matters when range is the References sequence itself, because ToList then copies an
            // already empty list.
            if (clear)
            {
                ClearReferences();
                References = range.ToList();
            }
            else
            {
                // The copy is taken before the clear, because ClearReferences empties the list
                // that References currently points to.
                var temp = new List<IReference>(References);
                temp.AddRange(range);

                ClearReferences();

                // The new list replaces the old one instead of being merged into it, so any caller
                // still holding the old References sequence sees it empty.
                References = temp;
            }
        }

        /// <summary>
        /// Retorna uma referência do manifesto pelo uri
        /// </summary>
        /// <param name="uri">Uri da referência</param>
        /// <returns>Retorna um objeto Reference pelo uri informado</returns>
        public IReference GetReference(string uri)
        {
            // A missing Uri gives null rather than an exception.
            if (!ExistsReference(uri)) return null;

            return References.FirstOrDefault(r => r.Uri.Equals(uri));
        }

        /// <summary>
        /// Remove uma referência do manifesto
        /// </summary>
        /// <param name="uri">Uri da referência que será removida</param>
        public void RemoveReference(string uri)
        {
            var r = GetReference(uri);
            // Remove takes out the first matching instance only; when a range has added duplicates
            // of the same Uri, later copies stay.
            if (r != null) (References as List<IReference>).Remove(r);
        }

        /// <summary>
        /// Remove todas as referências do manifesto
        /// </summary>
        public void ClearReferences()
        {
            (References as List<IReference>).Clear();
        }

        #endregion
        #region Properties


        /// <summary>
        /// Obtém a lista de referências do manifesto
        /// </summary>
        public IEnumerable<IReference> References { get; private set; }

        #endregion        
    }
}
