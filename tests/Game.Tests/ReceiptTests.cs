// Reading an App Store receipt: a small PKCS#7 receipt built here in DER, its content read by IAP.AppReceipt; LoadReceiptFile stays behind the genuine check.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ReceiptTests : EngineTest
	{
		static byte[] Der(int tag, params byte[][] parts)
		{
			MemoryStream body = new MemoryStream();
			foreach (byte[] part in parts)
				body.Write(part, 0, part.Length);
			int n = (int)body.Length;
			MemoryStream der = new MemoryStream();
			der.WriteByte((byte)tag);
			if (n < 128)
				der.WriteByte((byte)n);
			else
			{
				der.WriteByte(0x82);
				der.WriteByte((byte)(n >> 8));
				der.WriteByte((byte)n);
			}
			body.WriteTo(der);
			return der.ToArray();
		}

		static byte[] Int(int value)
		{
			return value < 128 ? Der(2, new byte[] { (byte)value }) : Der(2, new byte[] { (byte)(value >> 8), (byte)value });
		}

		static byte[] Utf8(string text)
		{
			return Der(12, Encoding.UTF8.GetBytes(text));
		}

		// A receipt attribute: SEQUENCE { type, version, OCTET STRING value }.
		static byte[] Attribute(int type, byte[] value)
		{
			return Der(0x30, Int(type), Int(1), Der(4, value));
		}

		static readonly byte[] Hash = { 9, 8, 7, 6 };

		// ContentInfo(signedData) holding SignedData { version, digests, ContentInfo(data) holding the payload, signers }.
		static byte[] Receipt(byte[] content)
		{
			byte[] signedData = Der(0x30, Int(1), Der(0x31),
				Der(0x30, Der(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 }), Der(0xA0, content)),
				Der(0x31));
			return Der(0x30, Der(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 }), Der(0xA0, signedData));
		}

		// The signed content: an OCTET STRING holding the receipt's attribute SET.
		static byte[] Content()
		{
			byte[] purchase = Der(0x31, Attribute(1701, Int(2)), Attribute(1702, Utf8("coins.500")), Attribute(1703, Der(22, Encoding.ASCII.GetBytes("1000000042"))));
			return Der(4, Der(0x31, Attribute(2, Utf8(Application.identifier)), Attribute(3, Utf8("1.2")),
				Attribute(4, new byte[200]), Attribute(17, purchase), Attribute(5, Hash)));
		}

		// The content read as ParseReceipt reads it out of the signed data.
		static IAP.AppReceipt Read(byte[] content, int length)
		{
			IAP.BerNode node = new IAP.BerNode();
			node.Parse(content, 0, (uint)length);
			IAP.AppReceipt receipt = new IAP.AppReceipt();
			receipt.Parse(node);
			return receipt;
		}

		[Fact]
		public void ReceiptIsReadWithItsPurchase()
		{
			byte[] data = Content();
			IAP.AppReceipt receipt = Read(data, data.Length);

			Assert.Equal(Application.identifier, receipt.bundle_id);
			Assert.Equal("1.2", receipt.application_version);
			Assert.Equal(200, receipt.opaque.Length);
			Assert.Equal(Hash, receipt.hash);
			IAP.InAppPurchaseReceipt purchase = Assert.Single(receipt.in_app);
			Assert.Equal("coins.500", purchase.product_id);
			Assert.Equal(2, purchase.quantity);
			Assert.Equal("1000000042", purchase.transaction_id);
		}

		[Fact]
		public void ReceiptFileIsNotReadWithoutTheGenuineCheck()
		{
			// The receipt is this app's and parses, so only the genuine check keeps it out.
			string path = Path.Combine(dataRoot, "receipt");
			Directory.CreateDirectory(dataRoot);
			File.WriteAllBytes(path, Receipt(Content()));
			Assert.Null(IAP.LoadReceiptFile(path));
		}

		[Fact]
		public void MalformedReceiptIsRejected()
		{
			byte[] data = Content();
			// Cut short, an object runs past the end.
			Assert.Throws<Exception>(() => Read(data, data.Length - 1));
			// Indefinite lengths are not DER.
			Assert.Throws<Exception>(() => Read(new byte[] { 4, 0x80, 0, 0 }, 4));
			// The content must hold a SET of attributes.
			byte[] wrong = Der(4, Utf8("1.2"));
			Assert.Throws<Exception>(() => Read(wrong, wrong.Length));
		}
	}
}
