/*
 * Keeps a texture both as PNG bytes and as a System.Drawing bitmap, building each one lazily from
 * the other. The first read of Image decodes the bytes into a bitmap. SetPixel, SetRect and
 * SetSize edit that bitmap and mark the bytes stale, and the next RawData read or Serialize call
 * encodes the bitmap back to PNG. Serialize writes a 32-bit length followed by the bytes, and
 * Deserialize reads that layout back without decoding.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace CraftStudioCommon.ProjectData
{
    public class Texture
    {
        private byte[] m_rawData;
        /// <summary>
        /// Set by every bitmap edit and cleared only in Serialize, so while it is true each RawData
        /// read encodes the PNG again.
        /// </summary>
        private Boolean m_bNeedRawDataReconstruction;
        private Bitmap m_image;

        public Texture(Byte[] _rawData)
        {
            m_rawData = _rawData;
        }

        /// <summary>
        /// No bytes exist yet, so SetSize takes its blank path and fills the new bitmap with white.
        /// </summary>
        public Texture(ushort _uiWidth, ushort _uiHeight)
        {

            SetSize(_uiWidth, _uiHeight);
        }

        public byte[] RawData
        {
            get
            {
                if (m_bNeedRawDataReconstruction)
                {
                    ReconstructRawData();
                }

                return m_rawData;
            }
        }

        public Bitmap Image
        {
            get
            {
                if (m_image == null)
                {
                    // Decoding needs m_rawData. A texture created from a width and height already
                    // has m_image, so it never reaches this call.
                    ConstructImageFromRawData();
                }

                return m_image;
            }
        }

        public void Serialize(BinaryWriter _writer)
        {
            if (m_bNeedRawDataReconstruction)
            {
                ReconstructRawData();
                m_bNeedRawDataReconstruction = false;
            }

            // The length goes first so Deserialize knows how many bytes to read.
            _writer.Write((UInt32)m_rawData.Length);
            _writer.Write(m_rawData);
        }

        public static Texture Deserialize(BinaryReader _reader)
        {
            UInt32 ulRawDataLength = _reader.ReadUInt32();

            // The bytes are stored as they are; PNG decoding waits until Image is first read.
            return new Texture(_reader.ReadBytes((int)ulRawDataLength));
        }

        public void SetPixel(ushort _uiX, ushort _uiY, Color _color)
        {
            // Going through Image decodes the bitmap first when needed, and Bitmap.SetPixel throws
            // if the coordinates fall outside it.
            Image.SetPixel(_uiX, _uiY, _color);

            m_bNeedRawDataReconstruction = true;
        }

        public void SetRect(ushort _uiX, ushort _uiY, Byte[] _pngData)
        {
            Graphics g = Graphics.FromImage(Image);
            using (MemoryStream ms = new MemoryStream(_pngData))
            {
                Bitmap bitmapToDraw = (Bitmap)Bitmap.FromStream(ms);
                // Forcing 96 dpi, the same value ConstructImageFromRawData uses, stops DrawImage
                // from rescaling by resolution, so a 16x16 PNG covers exactly 16x16 pixels.
                bitmapToDraw.SetResolution(96, 96);
                g.DrawImage(bitmapToDraw, _uiX, _uiY);
                bitmapToDraw.Dispose();
            }
            g.Dispose();

            m_bNeedRawDataReconstruction = true;
        }

        public void SetSize(ushort _uiWidth, ushort _uiHeight)
        {
            Bitmap newImage = new Bitmap(_uiWidth, _uiHeight);

            // Undecoded bytes are decoded first so the old content can be copied into the resized
            // bitmap.
            if (m_rawData != null && m_image == null)
            {
                ConstructImageFromRawData();
            }

            Graphics g = Graphics.FromImage(newImage);
            if (m_image == null)
            {
                g.Clear(Color.White);
                g.Dispose();
            }
            else
            {
                // SourceCopy copies the source pixels, alpha included, instead of blending them
                // over the new bitmap.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(m_image, 0, 0);

                SolidBrush whiteBrush = new SolidBrush(Color.White);
                // Only growth needs filling, because shrinking just crops. Example: resizing 32x16
                // to 48x32 fills x 32..47 across the full height, then y 16..31 across the full
                // width.
                if (newImage.Width > m_image.Width)
                {
                    g.FillRectangle(whiteBrush, new Rectangle(m_image.Width, 0, newImage.Width - m_image.Width, newImage.Height));
                }
                if (newImage.Height > m_image.Height)
                {
                    g.FillRectangle(whiteBrush, new Rectangle(0, m_image.Height, newImage.Width, newImage.Height - m_image.Height));
                }

                // The old bitmap is released because m_image is replaced below.
                m_image.Dispose();
            } 
            g.Dispose();

            m_image = newImage;

            m_bNeedRawDataReconstruction = true;
        }

        private void ConstructImageFromRawData()
        {
            MemoryStream ms = new MemoryStream(m_rawData);
            m_image = (Bitmap)Bitmap.FromStream(ms);
            m_image.SetResolution(96, 96); // assume png files are meant to be at 96 dpi

            ms.Dispose();
        }

        private void ReconstructRawData()
        {
            // The capacity is only a size hint: the old byte length, or 1024 when there are no
            // bytes yet.
            MemoryStream ms = new MemoryStream(m_rawData != null ? m_rawData.Length : 1024);

            Image.Save(ms, ImageFormat.Png);
            m_rawData = ms.ToArray();

            ms.Dispose();
        }
    }
}
