/*
 * Mutable record of one upload job: its id and flags, current state, reference number, the paths
 * of the JPK file and its plain and signed metadata, the parsed metadata and the parts to send.
 */
using System;
using System.Collections.Generic;

using Jpk.Models.Xml;

namespace Jpk.Desktop.Models
{
    public class DocumentJob
    {
        public Guid Id { get; set; }

        public bool IsActive { get; set; }

        public bool IsFaulted { get; set; }

        public DocumentJobState State { get; set; }

        public string ReferenceNumber { get; set; }

        public string JpkFilePath { get; set; }

        public string MetadataPath { get; set; }

        public string SignedMetadataPath { get; set; }

        public InitUploadRequest Metadata { get; set; }

        public List<DocumentPart> Parts { get; set; }

        public DocumentJob()
        {
            // Parts starts empty rather than null, so callers can add parts right away.
            this.Parts = new List<DocumentPart>();
        }
    }
}
