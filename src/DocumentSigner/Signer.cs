/*
 * Adds an XML digital signature to an Open Packaging Conventions package held in a memory stream.
 * SignDocument builds a manifest inside one XmlDocument: AddReference hashes each
 * non-relationships part with SHA-256, and AddRelationshipsReference hashes a transformed copy of
 * each part's and the package's relationships. PackageObjectContent wraps that manifest with a UTC
 * signing time into one object, which SignedXml references and signs with the certificate's RSA
 * private key, placing the certificate in KeyInfo. The origin and signature parts are created only
 * after signing, from a part list taken earlier, so the manifest never lists them.
 */
namespace DocumentSigner
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Xml;

    /// <summary>
    /// Signs Open Packaging Conventions documents (.xlsx and the like) with a certificate, as
    /// ECMA-376 Part 2 describes: an XML signature part, reached from the package through the
    /// digital signature origin part, whose manifest holds the digest of every part and of every
    /// relationship (through the relationships transform), signed with the certificate's RSA key.
    /// </summary>
    public class Signer
    {
        /// <summary>
        /// Namespace of the mdssi elements written here, SignatureTime and RelationshipReference.
        /// </summary>
        private const string DigitalSignatureNamespace = "http://schemas.openxmlformats.org/package/2006/digital-signature";
        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";
        /// <summary>
        /// Written as the algorithm of each relationships reference; the digest it stands for is
        /// computed by hand in AddRelationshipsReference, not by SignedXml.
        /// </summary>
        private const string RelationshipTransform = "http://schemas.openxmlformats.org/package/2006/RelationshipTransform";
        private const string OriginRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";
        private const string SignatureRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature";
        private const string RelationshipsContentType = "application/vnd.openxmlformats-package.relationships+xml";
        /// <summary>
        /// Used for the object reference and as the DigestMethod of every manifest reference, which
        /// AddReference always computes with SHA256, so the URI and the hash must agree.
        /// </summary>
        private const string DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        private const string SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        /// <summary>
        /// Id of the object holding the manifest and signing time; the one SignedXml reference
        /// points to it as "#idPackageObject".
        /// </summary>
        private const string PackageObjectId = "idPackageObject";

        /// <summary>
        /// Must carry an RSA private key, since SignDocument takes its signing key from
        /// GetRSAPrivateKey; the certificate is only read here.
        /// </summary>
        private readonly X509Certificate2 certificate;

        public Signer(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        /// <summary>
        /// Adds the signature to the package the stream holds; the stream is left at its end.
        /// </summary>
        public void SignDocument(MemoryStream document)
        {
            // The new parts reach the caller's stream only when the package is disposed at the end
            // of this block.
            using (Package package = Package.Open(document, FileMode.Open, FileAccess.ReadWrite))
            {
                // Keeps whitespace as built, so the saved XML matches what was canonicalized and
                // signed.
                var signatureDocument = new XmlDocument { PreserveWhitespace = true };
                XmlElement manifest = signatureDocument.CreateElement("Manifest", SignedXml.XmlDsigNamespaceUrl);
                // Relationships parts are skipped because their content is covered by the
                // relationship references; ToList fixes the part list before any part is read.
                foreach (PackagePart part in package.GetParts().Where(part => part.ContentType != RelationshipsContentType).ToList())
                {
                    using (Stream content = part.GetStream(FileMode.Open, FileAccess.Read))
                    {
                        AddReference(manifest, part.Uri, part.ContentType, null, content);
                    }

                    // Each part's relationships are referenced through that part's .rels URI; a
                    // part with no relationships adds no reference.
                    AddRelationshipsReference(manifest, PackUriHelper.GetRelationshipPartUri(part.Uri), part.GetRelationships().ToList());
                }

                // The package's own relationships, whose part URI derived from "/" is
                // "/_rels/.rels".
                AddRelationshipsReference(manifest, PackUriHelper.GetRelationshipPartUri(new Uri("/", UriKind.Relative)), package.GetRelationships().ToList());

                var signedXml = new SignedXml(signatureDocument) { SigningKey = this.certificate.GetRSAPrivateKey() };
                signedXml.Signature.Id = "SignatureIdValue";
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                signedXml.SignedInfo.SignatureMethod = SignatureMethod;
                // The object's data is the manifest followed by SignatureProperties; the reference
                // below hashes it after C14N.
                signedXml.AddObject(new DataObject { Id = PackageObjectId, Data = PackageObjectContent(signatureDocument, manifest) });
                // Type marks the reference target as a ds:Object rather than an external resource.
                var reference = new Reference("#" + PackageObjectId) { Type = SignedXml.XmlDsigNamespaceUrl + "Object", DigestMethod = DigestMethod };
                reference.AddTransform(new XmlDsigC14NTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(this.certificate));
                signedXml.ComputeSignature();
                // The signature becomes the document's root element; until now the manifest lived
                // only inside the object.
                signatureDocument.AppendChild(signatureDocument.ImportNode(signedXml.GetXml(), true));

                // The origin part is reached through a package relationship, and the signature
                // part through a relationship of the origin part.
                PackagePart origin = package.CreatePart(new Uri("/_xmlsignatures/origin.sigs", UriKind.Relative), "application/vnd.openxmlformats-package.digital-signature-origin");
                package.CreateRelationship(origin.Uri, TargetMode.Internal, OriginRelationshipType);
                PackagePart signaturePart = package.CreatePart(new Uri("/_xmlsignatures/sig1.xml", UriKind.Relative), "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");
                origin.CreateRelationship(signaturePart.Uri, TargetMode.Internal, SignatureRelationshipType);
                using (Stream signatureStream = signaturePart.GetStream(FileMode.Create, FileAccess.Write))
                {
                    signatureDocument.Save(signatureStream);
                }
            }
        }

        /// <summary>
        /// The manifest and the signing time, as the content of the package object.
        /// </summary>
        private static XmlNodeList PackageObjectContent(XmlDocument document, XmlElement manifest)
        {
            var content = document.CreateElement("Content");
            content.AppendChild(manifest);
            XmlElement properties = document.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
            XmlElement property = document.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
            property.SetAttribute("Id", "idSignatureTime");
            property.SetAttribute("Target", "#SignatureIdValue");
            XmlElement time = document.CreateElement("mdssi", "SignatureTime", DigitalSignatureNamespace);
            time.AppendChild(document.CreateElement("mdssi", "Format", DigitalSignatureNamespace)).InnerText = "YYYY-MM-DDThh:mm:ssTZD";
            // T and Z are not .NET format specifiers, so they appear literally around the UTC
            // time.
            time.AppendChild(document.CreateElement("mdssi", "Value", DigitalSignatureNamespace)).InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            properties.AppendChild(property).AppendChild(time);
            content.AppendChild(properties);
            // The Content element is never attached to the document; it only groups the two nodes
            // handed to DataObject.Data.
            return content.ChildNodes;
        }

        /// <summary>
        /// A reference to the relationships part that holds the relationships, whose digest is
        /// that of the relationships transform's output: the relationships selected by id,
        /// sorted by id, with their target mode, canonicalized. Nothing for no relationships.
        /// </summary>
        private static void AddRelationshipsReference(XmlElement manifest, Uri relationshipsPartUri, IList<PackageRelationship> relationships)
        {
            // Without this return an empty Relationships element would be hashed and referenced.
            if (relationships.Count == 0)
            {
                return;
            }

            var transformed = new XmlDocument();
            XmlElement root = transformed.CreateElement("Relationships", RelationshipsNamespace);
            transformed.AppendChild(root);
            // Ordinal order sorts by character codes, so "rId10" comes before "rId2" because '1'
            // is less than '2'.
            foreach (PackageRelationship relationship in relationships.OrderBy(relationship => relationship.Id, StringComparer.Ordinal))
            {
                XmlElement element = transformed.CreateElement("Relationship", RelationshipsNamespace);
                element.SetAttribute("Id", relationship.Id);
                // OriginalString keeps the target exactly as the relationship holds it, relative
                // or absolute.
                element.SetAttribute("Target", relationship.TargetUri.OriginalString);
                // Always written, as the enum name "Internal" or "External".
                element.SetAttribute("TargetMode", relationship.TargetMode.ToString());
                element.SetAttribute("Type", relationship.RelationshipType);
                root.AppendChild(element);
            }

            var canonicalization = new XmlDsigC14NTransform();
            // The canonical bytes of this rebuilt document are what gets hashed, so a verifier
            // applying the listed transforms must reach the same bytes.
            canonicalization.LoadInput(transformed);
            XmlDocument document = manifest.OwnerDocument;
            XmlElement relationshipTransform = document.CreateElement("Transform", SignedXml.XmlDsigNamespaceUrl);
            relationshipTransform.SetAttribute("Algorithm", RelationshipTransform);
            // The selections keep the relationships' own order, unlike the sorted elements hashed
            // above.
            foreach (PackageRelationship relationship in relationships)
            {
                XmlElement selection = document.CreateElement("mdssi", "RelationshipReference", DigitalSignatureNamespace);
                selection.SetAttribute("SourceId", relationship.Id);
                relationshipTransform.AppendChild(selection);
            }

            XmlElement transforms = document.CreateElement("Transforms", SignedXml.XmlDsigNamespaceUrl);
            transforms.AppendChild(relationshipTransform);
            // Second transform: C14N after the relationship transform, matching the
            // canonicalization applied to the rebuilt document.
            transforms.AppendChild(document.CreateElement("Transform", SignedXml.XmlDsigNamespaceUrl)).Attributes.Append(document.CreateAttribute("Algorithm")).Value = SignedXml.XmlDsigC14NTransformUrl;
            AddReference(manifest, relationshipsPartUri, RelationshipsContentType, transforms, (Stream)canonicalization.GetOutput(typeof(Stream)));
        }

        private static void AddReference(XmlElement manifest, Uri partUri, string contentType, XmlElement transforms, Stream content)
        {
            XmlDocument document = manifest.OwnerDocument;
            XmlElement reference = document.CreateElement("Reference", SignedXml.XmlDsigNamespaceUrl);
            // The URI joins the part URI with its content type, for example
            // "/_rels/.rels?ContentType=application/vnd.openxmlformats-package.relationships+xml".
            reference.SetAttribute("URI", partUri.OriginalString + "?ContentType=" + contentType);
            if (transforms != null)
            {
                reference.AppendChild(transforms);
            }

            reference.AppendChild(document.CreateElement("DigestMethod", SignedXml.XmlDsigNamespaceUrl)).Attributes.Append(document.CreateAttribute("Algorithm")).Value = DigestMethod;
            // The digest covers the stream from its current position to its end; part streams are
            // freshly opened and the canonical output is new, so both are hashed whole.
            using (var sha256 = SHA256.Create())
            {
                reference.AppendChild(document.CreateElement("DigestValue", SignedXml.XmlDsigNamespaceUrl)).InnerText = Convert.ToBase64String(sha256.ComputeHash(content));
            }

            manifest.AppendChild(reference);
        }
    }
}
