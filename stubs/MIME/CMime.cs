// Replaces the missing part of the outside MIME library (CMime, MimeEntity, MimeEntityCollection):
// only the members that CEMailProcessor calls. The MIME text itself is parsed and written by MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MIME
{
	/// <summary>
	/// A MIME message: its main entity (which carries the message headers) and the entities below it.
	/// </summary>
	public class CMime
	{
		private MimeEntity m_pMainEntity = null;

		/// <summary>
		/// Creates an empty message with an empty main entity.
		/// </summary>
		public CMime()
		{
			m_pMainEntity = new MimeEntity();
		}

		#region static method Parse

		/// <summary>
		/// Parses a message from its MIME text.
		/// </summary>
		public static CMime Parse(byte[] data)
		{
			using(MemoryStream loStream = new MemoryStream(data)){
				using(MimeKit.MimeMessage loMessage = MimeKit.MimeMessage.Load(loStream)){
					return FromMimeKit(loMessage);
				}
			}
		}

		/// <summary>
		/// Parses a message from the file that holds its MIME text.
		/// </summary>
		public static CMime Parse(string fileName)
		{
			using(MimeKit.MimeMessage loMessage = MimeKit.MimeMessage.Load(fileName)){
				return FromMimeKit(loMessage);
			}
		}

		private static CMime FromMimeKit(MimeKit.MimeMessage toMessage)
		{
			CMime loMime = new CMime();
			if(toMessage.Body != null){
				loMime.m_pMainEntity = MimeEntity.FromMimeKit(toMessage.Body);
			}

			// An address header that the message does not have stays null.
			MimeEntity loMain = loMime.m_pMainEntity;
			MimeKit.HeaderList loHeaders = toMessage.Headers;
			loMain.From = loHeaders.Contains(MimeKit.HeaderId.From) ? AddressList.FromMimeKit(toMessage.From) : null;
			loMain.To = loHeaders.Contains(MimeKit.HeaderId.To) ? AddressList.FromMimeKit(toMessage.To) : null;
			loMain.Cc = loHeaders.Contains(MimeKit.HeaderId.Cc) ? AddressList.FromMimeKit(toMessage.Cc) : null;
			loMain.Bcc = loHeaders.Contains(MimeKit.HeaderId.Bcc) ? AddressList.FromMimeKit(toMessage.Bcc) : null;
			loMain.Date = loHeaders.Contains(MimeKit.HeaderId.Date) ? toMessage.Date.LocalDateTime : DateTime.MinValue;
			loMain.MimeVersion = loHeaders["MIME-Version"];
			loMain.Priority = loHeaders.Contains("X-Priority") ? loHeaders["X-Priority"] : "3";
			loMain.Subject = toMessage.Subject;

			return loMime;
		}

		#endregion

		#region method ToStringData

		/// <summary>
		/// Writes the message as MIME text, lines ending in CRLF.
		/// </summary>
		public string ToStringData()
		{
			using(MimeKit.MimeMessage loMessage = new MimeKit.MimeMessage()){
				// Only the headers that the main entity holds; none of MimeKit's own (Date, Message-Id).
				loMessage.Headers.Clear();
				MimeEntity loMain = m_pMainEntity;
				if(loMain.From != null){ loMessage.From.AddRange(loMain.From.ToMimeKit()); }
				if(loMain.To != null){ loMessage.To.AddRange(loMain.To.ToMimeKit()); }
				if(loMain.Cc != null){ loMessage.Cc.AddRange(loMain.Cc.ToMimeKit()); }
				if(loMain.Bcc != null){ loMessage.Bcc.AddRange(loMain.Bcc.ToMimeKit()); }
				// DateTime.MinValue means no date.
				if(loMain.Date != DateTime.MinValue){ loMessage.Date = new DateTimeOffset(loMain.Date); }
				if(loMain.MimeVersion != null){ loMessage.Headers["MIME-Version"] = loMain.MimeVersion; }
				if(loMain.Priority != null){ loMessage.Headers["X-Priority"] = loMain.Priority; }
				if(loMain.Subject != null){ loMessage.Subject = loMain.Subject; }
				loMessage.Body = loMain.ToMimeKit();

				MimeKit.FormatOptions loOptions = MimeKit.FormatOptions.Default.Clone();
				loOptions.NewLineFormat = MimeKit.NewLineFormat.Dos;
				using(MemoryStream loStream = new MemoryStream()){
					loMessage.WriteTo(loOptions, loStream);
					return Encoding.UTF8.GetString(loStream.ToArray());
				}
			}
		}

		#endregion

		#region Properties Implementation

		/// <summary>
		/// Gets the main entity, which carries the message headers.
		/// </summary>
		public MimeEntity MainEntity
		{
			get{ return m_pMainEntity; }
		}

		/// <summary>
		/// Gets all entities of the message, the main entity first, then depth first.
		/// </summary>
		public MimeEntity[] MimeEntities
		{
			get{
				List<MimeEntity> loEntities = new List<MimeEntity>();
				m_pMainEntity.CollectEntities(loEntities);
				return loEntities.ToArray();
			}
		}

		/// <summary>
		/// Gets the entities whose Content-Disposition is attachment.
		/// </summary>
		public MimeEntity[] Attachments
		{
			get{ return Array.FindAll(this.MimeEntities, e => e.ContentDisposition == ContentDisposition.Attachment); }
		}

		/// <summary>
		/// Gets the decoded text of the first text/plain entity that is not an attachment, or null.
		/// </summary>
		public string BodyText
		{
			get{
				MimeEntity loBody = Array.Find(this.MimeEntities, e => e.ContentType == MediaType.Text_plain && e.ContentDisposition != ContentDisposition.Attachment);
				return loBody == null ? null : loBody.DataText;
			}
		}

		#endregion
	}

	/// <summary>
	/// One MIME entity: its headers, its data and its child entities.
	/// </summary>
	public class MimeEntity
	{
		private MediaType m_ContentType = MediaType.NotSpecified;
		private ContentTransferEncoding m_ContentTransferEncoding = ContentTransferEncoding.NotSpecified;
		private ContentDisposition m_ContentDisposition = ContentDisposition.NotSpecified;
		private string m_ContentDisposition_FileName = null;
		private Encoding m_pCharset = null;
		private byte[] m_pDataEncoded = null;
		private MimeEntityCollection m_pChildEntities = new MimeEntityCollection();

		/// <summary>
		/// Creates an empty entity.
		/// </summary>
		public MimeEntity()
		{
		}

		#region MimeKit conversion

		internal static MimeEntity FromMimeKit(MimeKit.MimeEntity toEntity)
		{
			MimeEntity loEntity = new MimeEntity();
			loEntity.m_ContentType = MediaTypeOf(toEntity.ContentType.MediaType, toEntity.ContentType.MediaSubtype);
			loEntity.m_pCharset = toEntity.ContentType.CharsetEncoding;
			if(toEntity.ContentDisposition != null){
				string lsDisposition = toEntity.ContentDisposition.Disposition.ToLower();
				loEntity.m_ContentDisposition = lsDisposition == "attachment" ? ContentDisposition.Attachment : lsDisposition == "inline" ? ContentDisposition.Inline : ContentDisposition.Unknown;
				loEntity.m_ContentDisposition_FileName = toEntity.ContentDisposition.FileName;
			}
			if(loEntity.m_ContentDisposition_FileName == null){
				loEntity.m_ContentDisposition_FileName = toEntity.ContentType.Name;
			}

			using(MemoryStream loData = new MemoryStream()){
				if(toEntity is MimeKit.Multipart){
					foreach(MimeKit.MimeEntity loChild in (MimeKit.Multipart)toEntity){
						loEntity.m_pChildEntities.Add(FromMimeKit(loChild));
					}
				}
				else if(toEntity is MimeKit.MimePart){
					MimeKit.MimePart loPart = (MimeKit.MimePart)toEntity;
					loEntity.m_ContentTransferEncoding = EncodingOf(loPart.ContentTransferEncoding);
					if(loPart.Content != null){
						// The content as it stands in the text, still encoded.
						loPart.Content.WriteTo(loData);
						loEntity.m_pDataEncoded = loData.ToArray();
					}
				}
				else if(toEntity is MimeKit.MessagePart){
					((MimeKit.MessagePart)toEntity).Message.WriteTo(loData);
					loEntity.m_pDataEncoded = loData.ToArray();
				}
			}
			return loEntity;
		}

		internal MimeKit.MimeEntity ToMimeKit()
		{
			MimeKit.MimeEntity loEntity = null;
			string[] laType = MimeTypeOf(m_ContentType).Split('/');
			if(m_pChildEntities.Count > 0){
				MimeKit.Multipart loMultipart = new MimeKit.Multipart(laType[0] == "multipart" ? laType[1] : "mixed");
				for(int i = 0; i < m_pChildEntities.Count; i++){
					loMultipart.Add(m_pChildEntities[i].ToMimeKit());
				}
				loEntity = loMultipart;
			}
			else{
				MimeKit.MimePart loPart = new MimeKit.MimePart(laType[0], laType[1]);
				if(m_pCharset != null){
					loPart.ContentType.CharsetEncoding = m_pCharset;
				}
				loPart.ContentTransferEncoding = MimeKitEncodingOf(m_ContentTransferEncoding);
				if(m_pDataEncoded != null){
					// Already encoded as the Content-Transfer-Encoding says, so written as it is.
					loPart.Content = new MimeKit.MimeContent(new MemoryStream(m_pDataEncoded), loPart.ContentTransferEncoding);
				}
				loEntity = loPart;
			}
			if(m_ContentDisposition == ContentDisposition.Attachment || m_ContentDisposition == ContentDisposition.Inline){
				loEntity.ContentDisposition = new MimeKit.ContentDisposition(m_ContentDisposition == ContentDisposition.Attachment ? "attachment" : "inline");
				if(m_ContentDisposition_FileName != null){
					loEntity.ContentDisposition.FileName = m_ContentDisposition_FileName;
				}
			}
			return loEntity;
		}

		internal void CollectEntities(List<MimeEntity> toEntities)
		{
			toEntities.Add(this);
			for(int i = 0; i < m_pChildEntities.Count; i++){
				m_pChildEntities[i].CollectEntities(toEntities);
			}
		}

		/// <summary>
		/// "image/gif" gives Image_gif; a subtype with no member of its own gives the family ("image/png" gives Image).
		/// </summary>
		private static MediaType MediaTypeOf(string tsMediaType, string tsSubtype)
		{
			string lsName = (tsMediaType + "_" + tsSubtype).Replace('-', '_').ToLower();
			foreach(MediaType leType in Enum.GetValues(typeof(MediaType))){
				if(leType.ToString().ToLower() == lsName){ return leType; }
			}
			foreach(MediaType leType in Enum.GetValues(typeof(MediaType))){
				if(leType.ToString().ToLower() == tsMediaType.ToLower()){ return leType; }
			}
			return MediaType.Unknown;
		}

		/// <summary>
		/// Image_gif gives "image/gif"; a family alone gives its octet-stream ("image/octet-stream"),
		/// except Text ("text/plain") and Multipart ("multipart/mixed").
		/// </summary>
		private static string MimeTypeOf(MediaType teType)
		{
			switch(teType){
				case MediaType.Text:         return "text/plain";
				case MediaType.Multipart:    return "multipart/mixed";
				case MediaType.NotSpecified:
				case MediaType.Unknown:      return "application/octet-stream";
			}
			string lsName = teType.ToString().ToLower();
			int lnAt = lsName.IndexOf('_');
			return lnAt < 0 ? lsName + "/octet-stream" : lsName.Substring(0, lnAt) + "/" + lsName.Substring(lnAt + 1).Replace('_', '-');
		}

		private static ContentTransferEncoding EncodingOf(MimeKit.ContentEncoding teEncoding)
		{
			switch(teEncoding){
				case MimeKit.ContentEncoding.Default:         return ContentTransferEncoding.NotSpecified;
				case MimeKit.ContentEncoding.SevenBit:        return ContentTransferEncoding._7bit;
				case MimeKit.ContentEncoding.EightBit:        return ContentTransferEncoding._8bit;
				case MimeKit.ContentEncoding.Binary:          return ContentTransferEncoding.Binary;
				case MimeKit.ContentEncoding.QuotedPrintable: return ContentTransferEncoding.QuotedPrintable;
				case MimeKit.ContentEncoding.Base64:          return ContentTransferEncoding.Base64;
				default:                                      return ContentTransferEncoding.Unknown;
			}
		}

		private static MimeKit.ContentEncoding MimeKitEncodingOf(ContentTransferEncoding teEncoding)
		{
			switch(teEncoding){
				case ContentTransferEncoding._7bit:           return MimeKit.ContentEncoding.SevenBit;
				case ContentTransferEncoding._8bit:           return MimeKit.ContentEncoding.EightBit;
				case ContentTransferEncoding.Binary:          return MimeKit.ContentEncoding.Binary;
				case ContentTransferEncoding.QuotedPrintable: return MimeKit.ContentEncoding.QuotedPrintable;
				case ContentTransferEncoding.Base64:          return MimeKit.ContentEncoding.Base64;
				default:                                      return MimeKit.ContentEncoding.Default;
			}
		}

		#endregion

		#region Properties Implementation

		/// <summary>
		/// Gets or sets the From addresses (message header).
		/// </summary>
		public AddressList From { get; set; }

		/// <summary>
		/// Gets or sets the To addresses (message header).
		/// </summary>
		public AddressList To { get; set; }

		/// <summary>
		/// Gets or sets the Cc addresses (message header).
		/// </summary>
		public AddressList Cc { get; set; }

		/// <summary>
		/// Gets or sets the Bcc addresses (message header).
		/// </summary>
		public AddressList Bcc { get; set; }

		/// <summary>
		/// Gets or sets the Date (message header), in local time; DateTime.MinValue for none.
		/// </summary>
		public DateTime Date { get; set; }

		/// <summary>
		/// Gets or sets the MIME-Version (message header).
		/// </summary>
		public string MimeVersion { get; set; }

		/// <summary>
		/// Gets or sets the X-Priority (message header); "3" for a parsed message without one.
		/// </summary>
		public string Priority { get; set; }

		/// <summary>
		/// Gets or sets the Subject (message header).
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// Gets or sets the Content-Type.
		/// </summary>
		public MediaType ContentType
		{
			get{ return m_ContentType; }
			set{ m_ContentType = value; }
		}

		/// <summary>
		/// Gets or sets the Content-Transfer-Encoding. Set it before Data or DataText.
		/// </summary>
		public ContentTransferEncoding ContentTransferEncoding
		{
			get{ return m_ContentTransferEncoding; }
			set{ m_ContentTransferEncoding = value; }
		}

		/// <summary>
		/// Gets or sets the Content-Disposition.
		/// </summary>
		public ContentDisposition ContentDisposition
		{
			get{ return m_ContentDisposition; }
			set{ m_ContentDisposition = value; }
		}

		/// <summary>
		/// Gets or sets the file name of the Content-Disposition (on parse, else the Content-Type name).
		/// </summary>
		public string ContentDisposition_FileName
		{
			get{ return m_ContentDisposition_FileName; }
			set{ m_ContentDisposition_FileName = value; }
		}

		/// <summary>
		/// Gets or sets the data as it stands in the MIME text, encoded as ContentTransferEncoding says.
		/// </summary>
		public byte[] DataEncoded
		{
			get{ return m_pDataEncoded; }
			set{ m_pDataEncoded = value; }
		}

		/// <summary>
		/// Gets or sets the decoded data; it is encoded by ContentTransferEncoding when set.
		/// </summary>
		public byte[] Data
		{
			get{
				if(m_pDataEncoded == null){ return null; }
				using(MemoryStream loData = new MemoryStream()){
					new MimeKit.MimeContent(new MemoryStream(m_pDataEncoded), MimeKitEncodingOf(m_ContentTransferEncoding)).DecodeTo(loData);
					return loData.ToArray();
				}
			}
			set{
				if(value == null){
					m_pDataEncoded = null;
					return;
				}
				using(MemoryStream loData = new MemoryStream()){
					using(MimeKit.IO.FilteredStream loFiltered = new MimeKit.IO.FilteredStream(loData)){
						loFiltered.Add(MimeKit.IO.Filters.EncoderFilter.Create(MimeKitEncodingOf(m_ContentTransferEncoding)));
						loFiltered.Write(value, 0, value.Length);
						loFiltered.Flush();
					}
					m_pDataEncoded = loData.ToArray();
				}
			}
		}

		/// <summary>
		/// Gets the decoded data as text in its charset (UTF-8 if none), or sets it as UTF-8 text.
		/// </summary>
		public string DataText
		{
			get{
				byte[] laData = this.Data;
				return laData == null ? null : (m_pCharset ?? Encoding.UTF8).GetString(laData);
			}
			set{
				m_pCharset = Encoding.UTF8;
				this.Data = value == null ? null : Encoding.UTF8.GetBytes(value);
			}
		}

		/// <summary>
		/// Gets the child entities (of a multipart entity).
		/// </summary>
		public MimeEntityCollection ChildEntities
		{
			get{ return m_pChildEntities; }
		}

		#endregion
	}

	/// <summary>
	/// The child entities of a MIME entity.
	/// </summary>
	public class MimeEntityCollection
	{
		private List<MimeEntity> m_pEntities = new List<MimeEntity>();

		/// <summary>
		/// Adds a new empty entity and returns it.
		/// </summary>
		public MimeEntity Add()
		{
			MimeEntity loEntity = new MimeEntity();
			Add(loEntity);
			return loEntity;
		}

		/// <summary>
		/// Adds the entity.
		/// </summary>
		public void Add(MimeEntity entity)
		{
			m_pEntities.Add(entity);
		}

		/// <summary>
		/// Gets the entity at the index.
		/// </summary>
		public MimeEntity this[int index]
		{
			get{ return m_pEntities[index]; }
		}

		internal int Count
		{
			get{ return m_pEntities.Count; }
		}
	}
}
