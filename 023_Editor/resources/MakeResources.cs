// Writes the three .resources sets the forms read (Editor.frmMain, Editor.ucSlider, Editor.DoubleSlider)
// with blank placeholder images. Not part of the build; run once under Mono:
//   mcs MakeResources.cs -r:System.Windows.Forms -r:System.Drawing && mono MakeResources.exe
// Mono's ImageListStreamer cannot serialise itself, so its "Data" (the 'MSFt' run-length image-list
// stream: header + one bitmap strip) is written here and stored with AddResourceData.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

[Serializable]
class StreamerData : ISerializable
{
	byte[] data;
	public StreamerData(byte[] d) { data = d; }
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.SetType(typeof(ImageListStreamer));
		info.AddValue("Data", data);
	}
}

class MakeResources
{
	// One glyph per ImageList1 index (0 clear, 1 sort, 3 join, 4 open, 5 remove, 6/7 up/down,
	// 8/9 forward/back, 10 info, 11 save, 12/13 success/failure).
	static readonly string[] Glyphs = { "x", "S", "", "J", "O", "-", "^", "v", ">", "<", "i", "s", "+", "!" };

	static byte[] ImageListData()
	{
		const int cx = 16, cy = 16, cols = 4;
		int count = Glyphs.Length, rows = (count + cols - 1) / cols;
		Bitmap strip = new Bitmap(cx * cols, cy * rows, PixelFormat.Format24bppRgb);
		using (Graphics g = Graphics.FromImage(strip))
		using (Font f = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
		{
			g.Clear(Color.White);
			for (int i = 0; i < count; i++)
				g.DrawString(Glyphs[i], f, Brushes.Black, (i % cols) * cx + 3, (i / cols) * cy + 1);
		}
		MemoryStream bmp = new MemoryStream();
		strip.Save(bmp, ImageFormat.Bmp);

		MemoryStream raw = new MemoryStream();
		BinaryWriter w = new BinaryWriter(raw);
		w.Write((ushort)0x4C49); w.Write((ushort)0x101);            // "IL", version
		w.Write((ushort)count); w.Write((ushort)count); w.Write((ushort)4);
		w.Write((ushort)cx); w.Write((ushort)cy);
		w.Write(0xFFFFFFFFu);                                        // no background colour
		w.Write((ushort)0x18);                                       // 24-bit colour, no mask
		for (int i = 0; i < 4; i++) w.Write((short)-1);              // overlays
		w.Write(bmp.ToArray());

		MemoryStream rle = new MemoryStream();
		rle.Write(new byte[] { 77, 83, 70, 116 }, 0, 4);             // "MSFt"
		byte[] b = raw.ToArray();
		for (int i = 0; i < b.Length; )
		{
			int n = 1;
			while (i + n < b.Length && n < 255 && b[i + n] == b[i]) n++;
			rle.WriteByte((byte)n); rle.WriteByte(b[i]);
			i += n;
		}
		return rle.ToArray();
	}

	static Bitmap Knob(Color c)
	{
		Bitmap k = new Bitmap(6, 6);
		using (Graphics g = Graphics.FromImage(k)) g.Clear(c);
		return k;
	}

	static void Main()
	{
		MemoryStream ser = new MemoryStream();
		new BinaryFormatter().Serialize(ser, new StreamerData(ImageListData()));
		using (ResourceWriter w = new ResourceWriter("Editor.frmMain.resources"))
		{
			w.AddResourceData("ImageList1.ImageStream", typeof(ImageListStreamer).AssemblyQualifiedName, ser.ToArray());
			Bitmap ib = new Bitmap(32, 32);
			using (Graphics g = Graphics.FromImage(ib)) g.Clear(Color.SteelBlue);
			w.AddResource("$this.Icon", Icon.FromHandle(ib.GetHicon()));
		}
		using (ResourceWriter w = new ResourceWriter("Editor.ucSlider.resources"))
			w.AddResource("picSlider.Image", Knob(Color.DimGray));
		using (ResourceWriter w = new ResourceWriter("Editor.DoubleSlider.resources"))
		{
			w.AddResource("picLeft.Image", Knob(Color.DimGray));
			w.AddResource("picRight.Image", Knob(Color.DimGray));
		}
	}
}
