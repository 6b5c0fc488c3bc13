using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BraneDor.Signature
{
    /// <summary>
    /// Classe que representa a referência das parte que estão assinadas dentro do documento OOXML.
    /// </summary>
    public class Reference : IReference
    {
        #region Constructors

        /// <summary>
        /// Método construtor que inica uma coleção de parâmetros de transformação
        /// </summary>
        public Reference()
        {
            Transforms = new List<string>();
        }

        /// <summary>
        /// Método construtor que cria um objeto Reference a partir de um nó XML.
        /// Este método é bastante utilizado para leitura de documentos e assinaturas assinadas
        /// </summary>
        /// <param name="noda">Nó XML</param>
        public Reference(XmlNode noda)
            :this()
        {
            // URI keeps its query part, for example "/word/document.xml?ContentType=...", and
            // GetPartName later cuts that off.
            Uri = noda.GetAttributeValue("URI");
            Type = noda.GetAttributeValue("Type");

            // DigestMethod is read without a null check, so a Reference element that lacks it
            // makes reading fail.
            var metodo = noda.GetChildNode("DigestMethod");
            DigestMethod = metodo.GetAttributeValue("Algorithm");

            DigestValue = noda.GetChildNodeValue("DigestValue");

            var transforms = noda.GetChildNode("Transforms");
            // A Reference with no Transforms element keeps an empty, non-null list.
            if (transforms == null) return;

            // Transforms are added in document order and without the duplicate check used by
            // AddTransform, so duplicates read from XML are kept.
            Transforms.AddRange(from cn in transforms.ChildNodes.Cast<XmlNode>()
                                where cn.Name.Equals("Transform")                                 
                                select cn.GetAttributeValue("Algorithm"));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determida se um parâmetro de transformação já existe na coleção. 
        /// </summary>
        /// <param name="value">Valor transformação que será determinada se já existe 
        /// na coleção</param>
        /// <returns>Retorna true se o parâmetro de transformação existe na coleção. Caso Contrário, false.</returns>
        public bool ExistsTransform(string value)
        {
            return Transforms.Any(t => t.Equals(value));
        }

        /// <summary>
        /// Adiciona um novo parâmetro de transformação na coleção.
        /// </summary>
        /// <param name="value">Valor do parâmetro</param>
        public void AddTransform(string value)
        {
            // AddTransform keeps the list free of repeats; the comparison is ordinal and
            // case-sensitive.
            if (ExistsTransform(value)) return;
            Transforms.Add(value);
        }

        /// <summary>
        /// Remove um parâmetro de transformação da coleção.
        /// </summary>
        /// <param name="value">Parâmetro que será removido da coleção</param>
        public void RemoveTransform(string value)
        {
            if (ExistsTransform(value)) 
                Transforms.Remove(value);
        }

        /// <summary>
        /// Remove todos os parâmetros de transformação da coleção
        /// </summary>
        public void ClearTransforms()
        {
            Transforms.Clear();
        }

        /// <summary>
        /// Retorna o nome da parte das apicações Microsoft Office.
        /// </summary>
        /// <returns>Retorna o nome da parte removendo as informações de Content Types.</returns>
        public string GetPartName()
        {
            // Both a null Uri and an all-whitespace Uri give an empty part name.
            if (this.Uri.IsNullOrWhiteSpace()) return String.Empty;

            var index = this.Uri.IndexOf("?ContentType=", StringComparison.Ordinal);
            // This is index > 0, not >= 0, so a Uri that starts with "?ContentType=" gives an
            // empty name, and a Uri with no ContentType query also gives an empty name. For
            // example, "/word/document.xml?ContentType=x" gives "/word/document.xml".
            if (index > 0)
                return this.Uri.Substring(0, this.Uri.IndexOf("?ContentType=", StringComparison.Ordinal));

            return String.Empty;
        }

        public Uri GetUri() 
        {
            // This returns null whenever GetPartName is empty, which includes a Uri with no
            // ContentType query. The result is always a relative Uri.
            return !GetPartName().IsNullOrEmpty() ? new Uri(GetPartName(), UriKind.Relative) : null;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Obtém ou define o valor do Uri do Reference. 
        /// O Uri informado deve ser relative
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Obtém ou define o tipo do nó Reference
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Obtém ou define o algoritmo utilizado para o método digest
        /// </summary>
        public string DigestMethod { get; set; }

        /// <summary>
        /// Obtém ou define o valor do Digest
        /// </summary>
        public string DigestValue { get; set; }

        /// <summary>
        /// Obtém a coleção de parâmetros de tranformação utilizados como referência.
        /// </summary>
        public List<string> Transforms { get; private set; }

        #endregion
    }
}
