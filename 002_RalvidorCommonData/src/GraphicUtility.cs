/*
 * Static GDI+ and WinForms drawing helpers: color matrices, packed 32-bit color arithmetic, bitmap
 * allocation and nine-slice stretching, DPI estimates from screen size, rectangle math, and path
 * builders for arrows and rounded shapes. Most packed-color helpers use a 0x00BBGGRR byte order,
 * since SplitColor reads red from the low byte, while Color.ToArgb gives 0xAARRGGBB; SwapRB,
 * ColorToInt and IntToColor convert between the two. DrawArrow measures two points, builds a
 * horizontal path with CreateCurvedArrowPath, then rotates and moves it into place. The arrow
 * builder writes its points into two static arrays shared by all calls. The bitmap helpers take
 * the bitmap by ref and dispose it before replacing it, so any other reference to the old instance
 * then points at a disposed bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Ralvidor.CommonData
{
 public static class GraphicUtility
 {
  /// <summary>
  /// Leaves every channel as is and, through the last row, adds red, green and blue to the three
  /// color channels. GDI+ works on 0..1 channel values, so 0.2 lifts a channel by about 51 of 255.
  /// Alpha is unchanged.
  /// </summary>
  public static ColorMatrix CreateColorMatrix(float red, float green, float blue)
  {
   return new ColorMatrix(
         new float[][]
        {
          new float[] {1, 0,  0, 0, 0},
          new float[] {0, 1,  0, 0, 0},
          new float[] {0, 0,  1, 0, 0},
          new float[] {0, 0,  0, 1, 0},
          new float[] { red, green, blue, 0, 1}
        });
  }
  /// <summary>
  /// Every output color channel gets the same weighted sum 0.3086·R + 0.6094·G + 0.0820·B, so the
  /// image turns gray; the 0.5 in the fourth row also halves alpha.
  /// </summary>
  public static ColorMatrix CreateGrayscaleMaxtrix()
  {
   return new ColorMatrix(
         new float[][]
        {
        new float[] { 0.3086f, 0.3086f, 0.3086f, 0, 0 },
        new float[] { 0.6094f, 0.6094f, 0.6094f, 0, 0 },
        new float[] { 0.0820f, 0.0820f, 0.0820f, 0, 0 },
        new float[] { 0, 0, 0, 0.5f, 0 },
        new float[] { 0, 0, 0, 0, 1 }
        });  
  }

  /// <summary>
  /// Draws add_b over b with its top-left corner at pnt; a null b makes the call do nothing.
  /// </summary>
  public static void CombineImages(Bitmap b, Bitmap add_b, Point pnt)
  {
   if (b != null)
   {
    Graphics g = Graphics.FromImage(b);
    g.DrawImage(add_b, pnt);
    g.Dispose();
   }  
  }

  /// <summary>
  /// The three DrawImageDisabled overloads chain down: a Point is split into left and top, a
  /// missing size becomes the image's own size (nothing is drawn for a null image), and the last
  /// overload does the work.
  /// </summary>
  public static void DrawImageDisabled(this Graphics g, Image image, Point p, double ScaleFactor)
  {
   DrawImageDisabled(g, image, p.X, p.Y, ScaleFactor);
  }
  public static void DrawImageDisabled(this Graphics g, Image image,  int left, int top, double ScaleFactor)
  {
   if (image != null)
    DrawImageDisabled(g, image, left, top, image.Width, image.Height , ScaleFactor);    
  }

  public static void DrawImageDisabled(this Graphics g, Image image, int left, int top, 
                                        int imageWidth, int imageHeight, double ScaleFactor)
  {
   // GetThumbnailImage requires an abort callback; this one never asks to abort.
   Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(() =>
      { return false; });
   // Both sides are scaled by ScaleFactor through CommonProc.FloorDown; the result goes through
   // 'as', so anything that is not a Bitmap leaves bm null and nothing is drawn.
   Bitmap bm = image.GetThumbnailImage(CommonProc.FloorDown(imageWidth * ScaleFactor), CommonProc.FloorDown(imageHeight * ScaleFactor),
                                   myCallback, IntPtr.Zero) as Bitmap;
   if (bm != null)
   {
    // Drawing honors an image's resolution, so the thumbnail is set to 96 DPI before ControlPaint
    // grays it; the temporary bitmap is disposed right after.
    bm.SetResolution(96, 96);
    ControlPaint.DrawImageDisabled(g, bm, left, top, Color.Transparent);
    bm.Dispose();
   }
  }

  /// <summary>
  /// Masks for a packed 32-bit color: AMASK is the alpha byte, RBMASK the bytes at bits 0 and 16,
  /// which can be multiplied together with room for their products, GMASK the byte at bit 8, and
  /// ONEALPHA one unit of alpha.
  /// </summary>
  private const uint AMASK = 0xFF000000;
  private const uint RBMASK = 0x00FF00FF;
  private const uint GMASK = 0x0000FF00;
  private const uint AGMASK = AMASK | GMASK;
  private const uint ONEALPHA = 0x01000000;
  public const uint COLOR_TRANSPARENT = 0;

  /// <summary>
  /// The packed overload keeps the byte order when InvertRB is false, so the ToArgb value goes in
  /// and comes back out as a proper Color.
  /// </summary>
  public static Color GetDissolveColor(Color TargetColor, Color BackColor, int FadePercent, bool InvertRB=false)
  {
   return Color.FromArgb((int)GetDissolveColor((uint)TargetColor.ToArgb(), (uint)BackColor.ToArgb(), FadePercent, InvertRB));
  }

  /// <summary>
  /// Moves each channel of BackColor toward TargetColor: result = back − (back −
  /// target)·FadePercent/100, with integer division truncating toward zero. Example: back 0, target
  /// 0xFF, 25 %: (0 − 255)·25/100 = −63, so the channel becomes 63. FadePercent 0 returns the back
  /// channels and 100 the target ones. The alpha byte always comes from TargetColor.
  /// </summary>
  public static UInt32 GetDissolveColor(UInt32 TargetColor, UInt32 BackColor, int FadePercent, bool InvertRB=false )
  {
   UInt32 R0, G0, B0; 
   SplitColor(BackColor, out R0, out G0, out B0);
   UInt32 R, G, B;    
   SplitColor(TargetColor, out R, out G, out B);

   // R0 − R is computed unsigned, and the cast to Int32 turns a wrapped difference back into its
   // negative value; the long keeps the subtraction signed before the result is cast back.
   R0 = (UInt32)((long)R0 - (Int32)(R0 - R) *  FadePercent / 100);
   // A result above 0xFF is capped so it cannot spill into the next byte.
   if (R0 > 0xFF)
    R0 = 0xFF;
   B0 = (UInt32)((long)B0 - (Int32)(B0 - B) *  FadePercent / 100);
   if (B0 > 0xFF)
    B0 = 0xFF;
   G0 = (UInt32)((long)G0 - (Int32)(G0 - G) *  FadePercent / 100);
   if (G0 > 0xFF)
    G0 = 0xFF;


   // With InvertRB, the bytes SplitColor read as red and blue trade places in the output;
   // otherwise the layout matches the input.
   if (InvertRB)
    return (UInt32)(R0 << 16)  |
           (UInt32)(G0 << 8)   |
           (UInt32)B0 | (TargetColor & AMASK); 
   else
    return (UInt32)(B0 << 16)  |
           (UInt32)(G0 << 8)   |
           (UInt32)R0 | (TargetColor & AMASK);
  }

  /// <summary>
  /// Draws c2 over c1 using c2's alpha A and 255 − A (for a byte, ~A &amp; 0xFF equals 255 − A).
  /// Red and blue are weighted together in the RBMASK lanes; each weighted sum is at most 255·255,
  /// which fits in a 16-bit lane, and &gt;&gt; 8 takes its high byte. Green is done the same way in
  /// its own lane. Result alpha is always 0xFF. Because &gt;&gt; 8 divides by 256, A = 255 turns a
  /// 0xFF channel into 0xFE.
  /// </summary>
  public static UInt32 GetAlphaBlended(UInt32 c1, UInt32 c2)
  {
   UInt32 A = c2 >> 24  ;
   UInt32 A1 = ~A & 0xFF;
   return ((((c2 & RBMASK) * A + (c1 & RBMASK)*A1) >> 8) & RBMASK) |
          ((((c2 & GMASK ) * A + (c1 & GMASK ) * A1) >> 8) & GMASK)  |
          AMASK;
  }

  /// <summary>
  /// Same blend with the weight supplied by the caller; A must fit in a byte, or ~A &amp; 0xFF is
  /// no longer 255 − A and the lane sums spill into neighbouring bytes.
  /// </summary>
  public static UInt32 GetAlphaBlended(UInt32 c1, UInt32 c2, UInt32 A)//A is less than 0x100 (byte)
  {
   UInt32 A1 = ~A & 0xFF;
   return ((((c2 & RBMASK) * A + (c1 & RBMASK) * A1) >> 8) & RBMASK) |
          ((((c2 & GMASK) * A + (c1 & GMASK) * A1) >> 8) & GMASK) |
          AMASK;
  }

  /// <summary>
  /// Blend that also composes alpha. Red and blue are handled as in GetAlphaBlended. Alpha and
  /// green are shifted down 8 bits before multiplying, so each product already lands in its byte
  /// and needs no final shift. On the c2 side ONEALPHA gives an alpha byte of 1, so a·ONEALPHA adds
  /// a to the alpha byte. The output alpha is about a + c1's alpha·(255 − a)/256.
  /// </summary>
  public static UInt32 GetAlphaBlended2(UInt32 c1, UInt32 c2)
  {  
   UInt32 a = (c2 & AMASK) >> 24;
   UInt32 a1 = 255 - a;
   UInt32 rb = ((a1 * (c1 & RBMASK)) + (a * (c2 & RBMASK))) >> 8;
   UInt32 ag = ((a1 * ((c1 & AGMASK) >> 8)) + (a * (ONEALPHA | ((c2 & GMASK) >> 8)))) ;
   return (rb & RBMASK) | (ag & AGMASK);
  }
  
  /// <summary>
  /// Reads the low 24 bits in 0x00BBGGRR order: red from the lowest byte, blue from bits 16 to 23.
  /// The alpha byte is ignored.
  /// </summary>
  public static void SplitColor(UInt32 col, out UInt32 r, out UInt32 g, out UInt32 b)
  {   
   b = (col & 0xFF0000) >> 16;
   g = (col & 0x00FF00) >> 8;
   r = (col & 0x0000FF);
  }

  /// <summary>
  /// Exchanges the bytes at bits 0 and 16 and keeps alpha and green, so 0xAARRGGBB becomes
  /// 0xAABBGGRR and back again.
  /// </summary>
  public static UInt32 SwapRB(UInt32 col)
  {
   UInt32 b = ((col & 0xFF0000) >> 16) ;
   UInt32 r = (col & 0xFF) << 16;
   col &= AGMASK;
   return (col | b | r);
  }
  /// <summary>
  /// Gives the packed order SplitColor reads; IntToColor with SwapRBEnabled undoes it.
  /// </summary>
  public static UInt32 ColorToInt(Color color)
  {
   return SwapRB((UInt32)color.ToArgb());
  }
  
  public static Color IntToColor(UInt32 col, bool SwapRBEnabled=true)
  {
   if (SwapRBEnabled)
    return Color.FromArgb((int)SwapRB(col));
   else
    return Color.FromArgb((int)col);
  }

  /// <summary>
  /// Takes the channels in SplitColor order and replaces col's alpha byte with Alpha.
  /// </summary>
  public static Color IntToColor(byte Alpha, UInt32 col)
  {
   UInt32 r, g, b;
   GraphicUtility.SplitColor(col, out r, out g, out b);
   return Color.FromArgb(Alpha, (byte)r, (byte)g, (byte)b);
  }

  /// <summary>
  /// Packs as 0xFFRRGGBB, the ToArgb order rather than the one SplitColor reads; R, G and B are
  /// expected in 0..255, as nothing masks them before shifting.
  /// </summary>
  public static UInt32 RGBToUint(int R, int G, int B)
  {
   return (UInt32)(B | G << 8 | R << 16 | unchecked((int)0xFF000000));
  }

  /// <summary>
  /// Only a zero alpha byte counts as transparent; the color bytes are ignored.
  /// </summary>
  public static bool IsTransparent(UInt32 col)
  {
   return (col & AMASK) == 0;
  }

  /// <summary>
  /// Col2 is the fallback, used only when Col1 is fully transparent.
  /// </summary>
  public static UInt32 GetColorWithReserve(UInt32 Col1, UInt32 Col2)
  {
   if (IsTransparent(Col1))
    return Col2;
   else
    return Col1;
  }

  /// <summary>
  /// While true, RetrieveApectFactors replaces its fixed 0.8/0.6 pair with factors computed from
  /// the screen.
  /// </summary>
  static bool DetectAspect = true;

  
  /// <summary>
  /// Splits a unit diagonal into width and height shares: the cosine and sine of the diagonal's
  /// angle equal width/diagonal and height/diagonal. For 1920×1080 the diagonal is about 2202.9,
  /// giving 0.8716 and 0.4903; the fixed 0.8/0.6 is the 4:3 case. An empty rectangle gives Atan2(0,
  /// 0) = 0, so 1 and 0.
  /// </summary>
  public static void RetrieveApectFactors(Rectangle ScreenRect, ref Double XAspect, ref Double YAspect)
  {
   XAspect = 0.8;
   YAspect = 0.6;

   if (DetectAspect)
   {
    double d = Math.Atan2(ScreenRect.Height, ScreenRect.Width);
    XAspect = Math.Cos(d);
    YAspect = Math.Sin(d);
   }
  }
  
  /// <summary>
  /// Treats MonitorFactor, clamped to 8..40, as the screen's diagonal, takes its width share and
  /// divides the pixel width by it. Example: 1920×1080 with 24 gives 24·0.8716 ≈ 20.92, and
  /// 1920/20.92 ≈ 91.8. An empty rectangle returns 96.
  /// </summary>
  public static double GetMonitorCorrectedXDPI(Rectangle ScreenRect, double MonitorFactor)
  {
   if (ScreenRect != Rectangle.Empty)
   {
    Double XAspect=1;
    Double YAspect=1;
    RetrieveApectFactors(ScreenRect, ref XAspect, ref YAspect);

    if (MonitorFactor < 8)
     MonitorFactor = 8;
    if (MonitorFactor > 40)
     MonitorFactor = 40;
    Double GlobalDiag = MonitorFactor * XAspect; 
    return ScreenRect.Width / GlobalDiag;   
   }
   return 96;
  }

  /// <summary>
  /// Height counterpart of GetMonitorCorrectedXDPI, using YAspect; it has no 96 fallback for an
  /// empty rectangle.
  /// </summary>
  public static double GetMonitorCorrectedDPIY(Rectangle ScreenRect, double MonitorFactor)
  {
   Double XAspect = 1;
   Double YAspect = 1;
   RetrieveApectFactors(ScreenRect, ref XAspect, ref YAspect);

   if (MonitorFactor < 8)
    MonitorFactor = 8;
   if (MonitorFactor > 40)
    MonitorFactor = 40;
   Double GlobalDiag = MonitorFactor * YAspect; 
   return ScreenRect.Height / GlobalDiag ;  
  }

  /// <summary>
  /// dpi/25.4 is pixels per millimetre, so dpi·10/25.4 is pixels per ten millimetres, then divided
  /// by GainFactor. Example: 96 dpi with gain 1 gives 37.8. A zero or negative dpi is taken as 96.
  /// </summary>
  public static double GetYStretch(double dpi, double GainFactor)
  {
   if (dpi<=0)
    dpi = 96;

   return dpi * 10/ (25.4f * GainFactor);
  }
  
  /// <summary>
  /// Draws into the whole of resultTexture and returns false only when either bitmap is null; the
  /// ref itself is not reassigned.
  /// </summary>
  public static bool stretchElegantTexture(Bitmap texture, ref Bitmap resultTexture, bool over = true, bool clear = true)
  {
   if (texture == null || resultTexture == null)
    return false;  

   Graphics g = Graphics.FromImage(resultTexture);
   bool Result = stretchElegantTexture(texture, g, resultTexture.Width, resultTexture.Height, over, clear);   
   g.Dispose();
   return Result;
  }
  /// <summary>
  /// Nine-slice stretch with a fixed 4-pixel border: corners are copied at their own size, top and
  /// bottom edges stretch only in width, left and right edges only in height, and the middle in
  /// both. Source middle spans are one pixel shorter than texture.Width − 8 or texture.Height − 8,
  /// so the texture needs more than 9 pixels per side, and the target at least 8, for no piece to
  /// overlap or go negative. Always returns true.
  /// </summary>
  public static bool stretchElegantTexture(Bitmap texture, Graphics g,int TextureWidth, int TextureHeight, bool over = true, bool clear = true)
  {  
   int bottom = 4;
   int top = 4;
   int left = 4;
   int right = 4;
   g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
   // SourceOver blends the texture onto what is there; SourceCopy writes its pixels, alpha
   // included, as they are.
   if (over)
    g.CompositingMode = CompositingMode.SourceOver;
   else
    g.CompositingMode = CompositingMode.SourceCopy;

   if (clear)
    g.Clear(Color.Transparent);

   g.DrawImage(texture, new Rectangle(0, 0, left, top), new Rectangle(0, 0, left, top), GraphicsUnit.Pixel);
   g.DrawImage(texture, new Rectangle(TextureWidth - right, 0, right, top), new Rectangle(texture.Width - right, 0, right, top), GraphicsUnit.Pixel);
   g.DrawImage(texture, new Rectangle(0, TextureHeight - bottom, left, bottom), new Rectangle(0, texture.Height - bottom, left, bottom), GraphicsUnit.Pixel);
   g.DrawImage(texture, new Rectangle(TextureWidth - right, TextureHeight - bottom, right, bottom), new Rectangle(texture.Width - right, texture.Height - bottom, right, bottom), GraphicsUnit.Pixel);

   g.DrawImage(texture, new Rectangle(left, 0, TextureWidth - left - right, top), new Rectangle(left, 0, texture.Width - left - right - 1, top), GraphicsUnit.Pixel);
   g.DrawImage(texture, new Rectangle(left, TextureHeight - bottom, TextureWidth - left - right, bottom), new Rectangle(left, texture.Height - bottom, texture.Width - left - right - 1, bottom), GraphicsUnit.Pixel);

   g.DrawImage(texture, new Rectangle(0, top, left, TextureHeight - top - bottom), new Rectangle(0, top, left, texture.Height - top - bottom - 1), GraphicsUnit.Pixel);
   g.DrawImage(texture, new Rectangle(TextureWidth - right, top, right, TextureHeight - top - bottom), new Rectangle(texture.Width - right, top, right, texture.Height - top - bottom - 1), GraphicsUnit.Pixel);

   g.DrawImage(texture, new Rectangle(left, top, TextureWidth - left - right, TextureHeight - top - bottom), new Rectangle(left, top, texture.Width - left - right - 1, texture.Height - top - bottom - 1), GraphicsUnit.Pixel); 
   return true;
  }

  /// <summary>
  /// Rounds size down to a multiple of quantum, takes off one more quantum, then steps down by
  /// quantum until the size is no more than a positive limit; an exact 0 becomes quantum. With
  /// quantum 8: 100 gives 96 − 8 = 88, or 48 with limit 50; 10 gives 0, returned as 8; 5 gives −8,
  /// which is returned as is.
  /// </summary>
  public static int quantImageSize(int size, int quantum = 8, int limit = 0)
  {
   if (size == 0)
    return 0;
   size = (size / quantum) * quantum - quantum;
   if (limit > 0)
   {
    while (size > limit)
     size -= quantum;
   }   
   if (size == 0)
    size = quantum;
   return size;
  }

  /// <summary>
  /// pin and pout hold the inner and outer edge points of a curved arrow. They are static and
  /// shared by all calls, and Steps never exceeds 15, so StepsMax + 1 entries are enough; each call
  /// rewrites entries 0..Steps before reading them.
  /// </summary>
  const int StepsMax = 20;
  
  static PointF[] pin = new PointF[StepsMax + 1];
  static PointF[] pout = new PointF[StepsMax + 1];
  /// <summary>
  /// Builds an arrow along the x axis from 0 to Length, centred on y = 0. A zero CurveFactor gives
  /// a straight shaft; otherwise the shaft follows a circular arc through (0, 0) and (Length, 0).
  /// LengthOffset trims both ends, Wide is the shaft width, and a nonzero Dir adds a head at the
  /// far end. ExtrudeLength receives how far the arc bows from the chord, 0 when straight. Returns
  /// null when trimming leaves nothing.
  /// </summary>
  public static GraphicsPath CreateCurvedArrowPath(float Length, float Wide, float LengthOffset, float CurveFactor, int Dir, ref float ExtrudeLength) 
  {
   ExtrudeLength = 0;
   // More curve means more segments: |CurveFactor| above 0.9 gives 15, above 0.75 gives 10, above
   // 0.5 gives 7, any other nonzero value 5.
   int Steps = 1;
   if (CurveFactor!=0)
   {
    float a = CurveFactor;
    if (a < 0)
     a = -a;
    if (a > 0.9)
     Steps = 15;
    else
     if (a > 0.75)
      Steps = 10;
     else
      if (a>0.5)
       Steps = 7;
      else 
       Steps = 5;    
   }

   float x1 = 0;
   float x2 = Length;
   float yo = 0;
   float AdvanceFormFactor = 9;   
   GraphicsPath OutPath = new GraphicsPath();    
   // The head is 2.5 shaft widths long, and halfKneeWide is its half-width at the widest point.
   // Example: Wide 4 gives fatWide 10 and halfKneeWide 2 + 10/2.1 ≈ 6.76.
   float fatWide =  Wide * 2.5f  ;
   float halfWide = Wide / 2;
   float halfKneeWide = halfWide + fatWide / 2.1f;      

   if (CurveFactor != 0)
   {
    float LOfsPercent = LengthOffset * 100 / Length;
    // The circle's centre lies on the chord's perpendicular bisector at height Length·(1/c − c).
    // Example: Length 100, c 0.5: yc = 150, xc = 50, Radius = √(50² + 150²) ≈ 158.1, so
    // ExtrudeLength = |150 − 158.1| ≈ 8.1.
    float yc =   (x2 - x1)*(1/CurveFactor - CurveFactor) + yo;
    float xc =   (x2 + x1) / 2;
    float Radius = (float)Math.Sqrt((xc - x2) * (xc - x2) + (yc - yo) * (yc - yo));

    if (yc < 0)
     ExtrudeLength = yc + Radius;
    else
     ExtrudeLength = yc - Radius;
    if (ExtrudeLength < 0)
     ExtrudeLength = -ExtrudeLength;

    // RadiusPlus and RadiusMinus are the inner and outer shaft edges; RadiPlus and RadiMinus are
    // the head's edges at the knee.
    float RadiusPlus = Radius - halfWide;
    float RadiusMinus = Radius + halfWide;

    float RadiPlus = Radius - halfKneeWide;
    float RadiMinus = Radius + halfKneeWide;

    // Angles are measured with y pointing down, matching the points built as yc − r·sin. In the
    // example, Fi0 = Atan2(150, −50) ≈ 108.4° lands on (0, 0), and Fi1 = 180° − Fi0 ≈ 71.6° lands
    // on (Length, 0).
    float Fi0 = (float)Math.Atan2(yc, x1 - xc);
    float Fi1 = (float)Math.PI - Fi0;
    if (Fi1 > Math.PI)
     Fi1 -= (float)Math.PI * 2;

    // LengthOffset's share of Length is cut as the same share of the angle span from each end.
    float DeltaFi = (Fi1 - Fi0) *  LOfsPercent / 100;
    Fi1 -= DeltaFi;      
    Fi0 +=  DeltaFi;
    
    // For a positive CurveFactor the arc runs from larger to smaller angles, for a negative one
    // the other way; if trimming zeroes or flips the span, there is nothing to draw.
    float DeltaFiOut = Fi1 - Fi0;
    if (CurveFactor < 0)
    {
     if (DeltaFiOut <= 0)
      return null;
    }
    else
     if (DeltaFiOut >= 0)
      return null;

    float FiKnee = Fi1;
    float FiC = 0;

    // DeltaKnee is the angle an arc of length fatWide covers at this radius, with the span's sign,
    // capped at a third of the span. FiC is the knee; the shaft now stops one ninth of the way
    // from knee to tip, while FiKnee keeps the tip angle.
    if (Dir != 0)
    {       
     float DeltaKnee = 0;
     if (DeltaFiOut != 0)
      DeltaKnee = DeltaFiOut *  fatWide / (Radius * Math.Abs(DeltaFiOut));
     else
      DeltaKnee = 0;
     if (CurveFactor < 0)
     {
      if (DeltaKnee > DeltaFiOut / 3)
       DeltaKnee = DeltaFiOut / 3;
     }
     else
      if (DeltaKnee < DeltaFiOut / 3)
       DeltaKnee = DeltaFiOut / 3;
     FiC = Fi1 - DeltaKnee;     
     Fi1 = FiC + (Fi1 - FiC) / AdvanceFormFactor;      
    }
    
    float DeltaX = (Fi1 - Fi0) / Steps;
    float ymax = float.MaxValue;
    float ymin = float.MinValue;
    
    int OrgN = 0;
    
    // Steps + 1 points along both edges from the start angle; OrgN ends as Steps + 1.
    for (int i = 0; i <= Steps; i++) 
    {
     float cos = (float)Math.Cos(Fi0);
     float sin = (float)Math.Sin(Fi0);
     OrgN++;
     pin[i].X=( xc + RadiusPlus * cos );     
     pin[i].Y=( yc - RadiusPlus * sin );

     pout[i].X=( xc + RadiusMinus * cos );
     pout[i].Y=( yc - RadiusMinus * sin );
     
     if (pout[i].Y > ymin) 
      ymin = pout[i].Y;
     if (pout[i].Y < ymax) 
      ymax = pout[i].Y;
    
     Fi0 += DeltaX;
    }
    // The outline runs forward along the outer edge, across the head through the outer knee p4,
    // the tip p6 and the inner knee p5, then back along the inner edge; CloseFigure joins the last
    // point to the first.
    for(int i=0; i<OrgN-1; i++)
    {      
     OutPath.AddLine(pout[i].X, pout[i].Y, pout[i + 1].X, pout[i + 1].Y);    
    }
    if (FiC != 0)
    {
     float cos = (float)Math.Cos(FiC);
     float sin = (float)Math.Sin(FiC);

     PointF p4 = new PointF(xc + RadiMinus * cos, yc - RadiMinus * sin);
     PointF p5 = new PointF(xc + RadiPlus * cos, yc - RadiPlus * sin);
     cos = (float)Math.Cos(FiKnee);
     sin = (float)Math.Sin(FiKnee);
     PointF p6 = new PointF(xc + Radius * cos, yc - Radius * sin);

     OutPath.AddLine(pout[OrgN - 1].X, pout[OrgN - 1].Y, p4.X, p4.Y);
     OutPath.AddLine(p4.X, p4.Y, p6.X, p6.Y);

     OutPath.AddLine(p6.X, p6.Y, p5.X, p5.Y);
     OutPath.AddLine(p5.X, p5.Y, pin[OrgN-1].X, pin[OrgN-1].Y);      
    }
    for(int i = OrgN - 1; i > 0; i--)
    {    
     OutPath.AddLine(pin[i].X, pin[i].Y, pin[i - 1].X, pin[i - 1].Y);      
    }
    OutPath.CloseFigure();
   }
   else //line
   {  
    float y1 = 0;
    float dy1 = y1 - halfWide;
    float dy2 = y1 + halfWide;

    // The straight shaft runs from LengthOffset to Length − LengthOffset.
    float LenAvail = Length - LengthOffset * 2;
    if (LenAvail <= 0)
     return null;

    if (Dir != 0)
    {
     float dKnee1 = y1 - halfKneeWide;
     float dKnee2 = y1 + halfKneeWide;
     
     float xKnee = 0;
     if (Dir != 0)
     {

      // Head length is fatWide, capped at a third of the remaining length. Example: Length 100,
      // Wide 4, no offset: DeltaKnee 10, xKnee 90, shaft end 90 + 10/9 ≈ 91.1, tip at 100,
      // half-width 6.76 at the knee.
      float DeltaKnee = fatWide;
      if (DeltaKnee > 0)
      {
       if (DeltaKnee > LenAvail / 3)
        DeltaKnee = LenAvail / 3;
      }
      else
       if (DeltaKnee < LenAvail / 3)
        DeltaKnee = LenAvail / 3;
      xKnee = LenAvail - DeltaKnee;
      LenAvail = xKnee + (LenAvail - xKnee) / AdvanceFormFactor;      
     }

     // Steps is 1 on this branch, so dx·Steps equals LenAvail, the shaft end.
     float dx = LenAvail / Steps;     
     OutPath.AddLines(new PointF[] 
     {
      new PointF(LengthOffset, dy2),
      new PointF(dx * Steps + LengthOffset, dy2),

      new PointF(xKnee + LengthOffset, dKnee2),
      new PointF(Length - LengthOffset, y1),
      new PointF(xKnee + LengthOffset, dKnee1),
      new PointF(dx * Steps + LengthOffset, dy1),
      new PointF(LengthOffset, dy1)
     });
    }
    else
     OutPath.AddLines(new PointF[] 
     {
      new PointF(LengthOffset, dy2),
      new PointF(LenAvail + LengthOffset, dy2),
      new PointF(LenAvail + LengthOffset, dy1),
      new PointF(LengthOffset, dy1)
     });
    OutPath.CloseFigure();
   }
   return OutPath;
  }

  /// <summary>
  /// Fills an arrow between p1 and p2 and outlines it in the same color at half brightness; equal
  /// points or a null path draw nothing. With Dir other than 1, the path's far end faces p1. Dir 1
  /// turns the path half a turn so the tip is at p2, after flipping the curve sign so the bulge
  /// stays on the same side of the line.
  /// </summary>
  public static void DrawArrow(Graphics g, Color color, PointF p1, PointF p2, float WidePercent, float LengthShift, float Curve, int Dir, ref float ExtrudeLength)
  {   
   float dx = p1.X - p2.X;
   float dy = p1.Y - p2.Y; 
   float Length = (float)Math.Sqrt(dx * dx + dy * dy);
   if (Length == 0)
    return;

   if (Curve < -0.999)
    Curve = -0.999f;
   if (Curve > 0.999)
    Curve = 0.999f;

   if (Dir == 1)
    Curve = -Curve;

   GraphicsPath path = GraphicUtility.CreateCurvedArrowPath(Length, WidePercent, LengthShift, Curve, Dir, ref ExtrudeLength);     
   if (path == null)
    return;

   Matrix mx = new Matrix();
   double a = Math.Atan2(dy, dx);
   if (Dir == 1)
    a = a - Math.PI;
   a = a * 180 / Math.PI;
   PointF MidPoint = new PointF(dx / 2 + p2.X, dy / 2 + p2.Y);
   // Matrix calls prepend by default, so the translation acts first, moving the path's centre
   // (Length/2, 0) onto MidPoint; the rotation then turns it about MidPoint.
   mx.RotateAt((float)a, MidPoint);
   mx.Translate((float)(MidPoint.X - Length / 2), (float)(MidPoint.Y));
   path.Transform(mx);    

   Color shadowColor = Color.FromArgb(color.A, (int)((float)color.R * 0.5), (int)((float)color.G * 0.5), (int)((float)color.B * 0.5));

   using (SolidBrush sb = new SolidBrush(color))
   using (SolidBrush sbs = new SolidBrush(shadowColor))
   {
    g.FillPath(sb, path);
    // The outline width scales with the shaft width: one unit per 150 of WidePercent.
    using (Pen shadowPen = new Pen(sbs, WidePercent / 150.0f))
     g.DrawPath(shadowPen, path);
   }   
  }

  /// <summary>
  /// Bounding box of both rectangles, then each side is moved out by the extensions (negative
  /// values shrink it). Right and Bottom are exclusive edges, so width and height are plain
  /// differences.
  /// </summary>
  public static Rectangle GetUnionRect(Rectangle Rect1, Rectangle Rect2, int ExtendHorizontal=0, int ExtendVertical=0)
  {
   int left = Rect1.Left < Rect2.Left ? Rect1.Left : Rect2.Left;
   int top = Rect1.Top < Rect2.Top ? Rect1.Top : Rect2.Top;
   int right = Rect1.Right > Rect2.Right ? Rect1.Right : Rect2.Right;
   int bottom = Rect1.Bottom > Rect2.Bottom ? Rect1.Bottom : Rect2.Bottom;
   if (ExtendHorizontal != 0)
   {
    left -= ExtendHorizontal;
    right += ExtendHorizontal;
   }
   if (ExtendVertical != 0)
   {
    top -= ExtendVertical;
    bottom += ExtendVertical;
   }
   return new Rectangle(left, top, right - left, bottom - top);
  }

  /// <summary>
  /// Overlap of the two rectangles, extended afterwards. When they only touch or do not meet,
  /// Rectangle.Empty is returned and no extension is applied. The sums are done in Int64 before the
  /// final cast back to int.
  /// </summary>
  public static Rectangle GetIntersectionRect(Rectangle Rect1, Rectangle Rect2, int ExtendHorizontal = 0, int ExtendVertical = 0)
  {
   Int64 left = Rect1.Left >= Rect2.Left ? Rect1.Left : Rect2.Left;
   Int64 right = Rect1.Right <= Rect2.Right ? Rect1.Right : Rect2.Right;
   if (left >= right)
    return Rectangle.Empty;
   Int64 top = Rect1.Top >= Rect2.Top ? Rect1.Top : Rect2.Top;
   Int64 bottom = Rect1.Bottom <= Rect2.Bottom ? Rect1.Bottom : Rect2.Bottom;
   if (top >= bottom)
    return Rectangle.Empty;

   if (ExtendHorizontal != 0)
   {
    left -= ExtendHorizontal;
    right += ExtendHorizontal;
   }
   if (ExtendVertical != 0)
   {
    top -= ExtendVertical;
    bottom += ExtendVertical;
   }

   return new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
  }

  /// <summary>
  /// Returns true when a new bitmap is created; sizes below 1 become 1. An existing bitmap is kept
  /// only when not Forced, its PixelFormat is defined and its size matches; it is not compared with
  /// Format. An exception while reading the old bitmap counts as a mismatch. The old bitmap is
  /// disposed before the new one is assigned to the ref.
  /// </summary>
  public static bool EnsureBitmapSize(ref Bitmap bmp, int RequiredWidth, int RequiredHeight, bool Forced = false, PixelFormat Format = PixelFormat.Format32bppArgb)
  {
   bool Result = true;
   if (RequiredWidth <= 0)
    RequiredWidth = 1;
   if (RequiredHeight <= 0)
    RequiredHeight = 1;

   if (!Forced && bmp != null)
   {
    try
    {
     if (bmp.PixelFormat != PixelFormat.Undefined && bmp.Width == RequiredWidth && bmp.Height == RequiredHeight)
      Result = false;
    }
    catch (Exception)
    {      
    }
   }
   
   if (Result)
   {
    DestroyBitmapDelicate(ref bmp);    
    bmp = new Bitmap(RequiredWidth, RequiredHeight, Format);
   }
   return Result;
  }

  public static bool CreateBitmapDelicate(ref Bitmap bmp, Size size, PixelFormat Format = PixelFormat.Format32bppArgb, bool Forced = false)
  {
   return CreateBitmapDelicate(ref bmp, size.Width, size.Height, Format, Forced);     
  }

  /// <summary>
  /// Same reuse rule as EnsureBitmapSize without the PixelFormat check. A nonpositive side gives a
  /// 10×10 bitmap instead; because the comparison uses the requested size, such a request never
  /// matches the 10×10 result and recreates it on every call.
  /// </summary>
  public static bool CreateBitmapDelicate (ref Bitmap bmp, int Width, int Height,PixelFormat Format = PixelFormat.Format32bppArgb, bool Forced=false)
  {
   bool Result = true;
   if (!Forced && bmp != null )
   {
    try
    {     
     if (bmp.Width == Width && bmp.Height == Height)
      Result = false;
    }
    catch (Exception)
    {
    }
   }

   if (Result)
   {
    DestroyBitmapDelicate(ref bmp);
    if (Width > 0 && Height > 0)
     bmp = new Bitmap(Width, Height, Format);
    else
     bmp = new Bitmap(10, 10, Format);
   }
   return Result;
  }
  /// <summary>
  /// Without aspectRatio, the whole container is returned. Otherwise the source is scaled to touch
  /// the container on its limiting side and centred on the other. Example: container 400×300,
  /// source 1920×1080: 1.333 &lt; 1.778, so width 400, height 225, y = 37.
  /// </summary>
  public static Rectangle AspectRatioResize(Size containerSize, Size srcSize, bool aspectRatio)
  {
   int x = 0, y = 0;
   int width = containerSize.Width, height = containerSize.Height;
   if (aspectRatio)
   { 
    double srcAspectRatio = (1.0 * srcSize.Width) / srcSize.Height;

    if ((1.0 * containerSize.Width) / containerSize.Height < srcAspectRatio)
    {    
     width = containerSize.Width;
     height = (int)(width / srcAspectRatio);  
     y = (containerSize.Height - height) / 2;    
     x = 0;
    }
    else
    {
     height = containerSize.Height;
     width = (int)(height * srcAspectRatio);          
     y = 0;    
     x = (containerSize.Width - width) / 2;      
    }
   }
   return new Rectangle(x, y, width, height);
  }
  /// <summary>
  /// Disposes the bitmap and clears the caller's reference; a null ref is left alone.
  /// </summary>
  public static void DestroyBitmapDelicate(ref Bitmap bmp)
  {
   if (bmp != null)
   {
    bmp.Dispose();
    bmp = null;
   }    
  }
  
  /// <summary>
  /// Each nonzero side value turns that side into half of an ellipse bulging that far out from an
  /// inner rectangle inset by the same amounts, so the shape still spans rect. If top + bottom or
  /// left + right reaches the height or width, that pair is set to 0; with all four 0, the plain
  /// rectangle is returned.
  /// </summary>
  public static GraphicsPath GetEllipticalRect(Rectangle rect, int left, int bottom, int right, int top)
  {
   if (rect.Height <= (top + bottom))
   {
    top = 0;
    bottom = 0;
   }
   if (rect.Width <= (left + right))
   {
    left = 0;
    right = 0;
   }
   
   GraphicsPath GP = new GraphicsPath();
   if ((left == 0) && (right == 0) && (bottom == 0) && (top == 0))
   {
    GP.AddRectangle(rect);
    return GP;
   }
   else
   {
    Rectangle rectClient = new Rectangle(rect.X + left, rect.Y + top,
                                         rect.Width - left - right, rect.Height - top - bottom);      
    // Sides are traced left, bottom, right, top with negative sweeps, each starting where the
    // previous one ends, and GraphicsPath joins them with lines. A zero top adds nothing, because
    // CloseFigure draws that edge.
    if (left > 0)
     GP.AddArc(new Rectangle(rectClient.X - left, rectClient.Y, 2 * left, rectClient.Height), 270, -180);
    else
     GP.AddLine(rectClient.X, rectClient.Y, rectClient.X, rectClient.Height + rectClient.Y);       
    
    if (bottom > 0)
     GP.AddArc(new Rectangle(rectClient.X, (rectClient.Height + rectClient.Y) - bottom, rectClient.Width, bottom * 2), 180, -180);
    else
     GP.AddLine(rectClient.X, rectClient.Y + rectClient.Height, rectClient.X + rectClient.Width, rectClient.Y + rectClient.Height);        
    
    if (right > 0)
     GP.AddArc(new Rectangle(rectClient.X - right + rectClient.Width, rectClient.Y, 2 * right, rectClient.Height), 90, -180);
    else
     GP.AddLine(rectClient.X + rectClient.Width, rectClient.Height + rectClient.Y, rectClient.X + rectClient.Width, rectClient.Y);        

    if (top > 0)
     GP.AddArc(new Rectangle(rectClient.X, rectClient.Y - top, rectClient.Width, 2 * top), 360, -180);
   }
   GP.CloseFigure();
   return GP;
  }
  /// <summary>
  /// Builds a 64-color palette of 8 columns by 8 rows, stored at y·8 + x. Column 0 is a gray ramp
  /// up from black and column 1 a ramp down from white, in steps of 0x10 per channel after the
  /// first. Columns 2 to 7 take a StandardColors base: row 0 as is, rows 1 to 3 at 25, 50 and 75 %
  /// of the way from black, rows 4 to 7 at 75, 50, 25 and 10 % of the way from white.
  /// </summary>
  public static Color[] GetStandardColorMatrix()
  {
   Color[] AdditionalColors;
   AdditionalColors = new Color[64];
   for (int x = 0; x < 8; x++)
   {
    uint col = StandardColors[x];
    uint resCol;

    if (x > 1) // saturated colors
    {
     for (int y = 0; y < 8; y++)
     {
      resCol = col;

      // Example for 0xFF0000 at 50 % from black: 0 − (0 − 255)·50/100 = 127, giving 0x7F0000. At
      // 75 % from white, the zero bytes become 255 − 191 = 64, giving 0xFF4040.
      switch (y)
      {
      case 1:
       resCol = GetDissolveColor(col, 0, 25);
       break;
      case 2:
       resCol = GetDissolveColor(col, 0, 50);
       break;
      case 3:
       resCol = GetDissolveColor(col, 0, 75);
       break;
      case 4:
       resCol = GetDissolveColor(col, 0xFFFFFF, 75);
       break;
      case 5:
       resCol = GetDissolveColor(col, 0xFFFFFF, 50);
       break;
      case 6:
       resCol = GetDissolveColor(col, 0xFFFFFF, 25);
       break;
      case 7:
       resCol = GetDissolveColor(col, 0xFFFFFF, 10);
       break;
      }
      // StandardColors carry no alpha and GetDissolveColor copies alpha from the target, so full
      // alpha is ORed in here.
      AdditionalColors[y * 8 + x] = Color.FromArgb((int)(resCol | 0xFF000000));
     }
    }
    else
     if (x == 0) // black
     {
      int y = 0;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF000000));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF1F1F1F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF2F2F2F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF3F3F3F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF4F4F4F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF5F5F5F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF6F6F6F));
      y += 8;
      AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF7F7F7F));
      y += 8;
     }
     else
      if (x == 1) // white
      {
       int y = 1;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFFFFFFF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFEFEFEF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFDFDFDF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFCFCFCF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFBFBFBF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFFAFAFAF));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF9F9F9F));
       y += 8;
       AdditionalColors[y] = Color.FromArgb(unchecked((int)0xFF8F8F8F));
       y += 8;
      }    
   }
   
   return AdditionalColors;
  }    
  /// <summary>
  /// Base colors are in 0xRRGGBB; GetDissolveColor treats all three bytes alike when InvertRB is
  /// false, so the byte order does not affect the palette.
  /// </summary>
  static uint[] StandardColors = new uint[] {0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFF00FF, 0x00FFFF, 0xFFFF00};
  
  /// <summary>
  /// Fewer than two points draw nothing. Below 10 points, each segment is drawn on its own; longer
  /// lists are first thinned by GetOptimizedPointArray and drawn in one DrawLines call. DoubleWidth
  /// repeats the line one pixel lower.
  /// </summary>
  public static void DrawOptimizedPolyline(this Graphics g, Pen pen, List<Point> list, bool DoubleWidth=false)
  {
   if (list == null || list.Count < 2)
    return;

   Point[] pts;   
   if (list.Count < 10)
   {
    Point prev = Point.Empty;         
    bool hasPrev = false;
    foreach (Point p in list)
    {
     if (hasPrev)
     {
      g.DrawLine(pen, prev.X, prev.Y, p.X, p.Y);        
      if (DoubleWidth)
       g.DrawLine(pen, prev.X, prev.Y + 1, p.X, p.Y + 1);
     }
     prev = p;     
     hasPrev = true;
    }
    return;
   }
   
   pts = GetOptimizedPointArray(list);
   g.DrawLines(pen, pts);
   if (DoubleWidth)
   {
    // ResetTransform sets the identity, so any transform g had before the call is gone afterwards
    // as well.
    g.TranslateTransform(0, 1);
    g.DrawLines(pen, pts);
    g.ResetTransform();
   }
  }
  
  /// <summary>
  /// Thins a polyline whose points pile up in the same x column. The first four points are always
  /// kept. After that, a point with the last kept x is dropped when its y equals that of either of
  /// the last two kept points. If the last two kept points form a vertical run on that x and the
  /// next input point is on it too, the point is absorbed, widening the run's ends to include its
  /// y.
  /// </summary>
  static Point[] GetOptimizedPointArray(List<Point> list)
  {
   List<int> ax = new List<int>();
   List<int> ay = new List<int>();
   int index1, index2;
   for (int i = 0; i < list.Count; i++)
   {
    bool SkipPoint = false;
    if (ax.Count > 3)
    {
     Point p = list[i];
     index1 = ax.Count - 1;
     if (p.X == ax[index1])
     {
      if (p.Y == ay[index1])
       continue;
      index2 = ax.Count - 2;
      if (p.Y == ay[index2])
       continue;
      if (ax[index1] == ax[index2])
      {
       // For the last point, the point itself stands in for the next one, so it can be absorbed
       // too.
       Point pNextX = (i < list.Count - 1) ? list[i + 1] : list[i];
       if (ax[index1] == pNextX.X)
       {        
        SkipPoint = true;
        // Example: kept (5,10),(5,20), then (5,3) followed by (5,25): 20 > 10 and 3 < 10, so
        // (5,10) becomes (5,3). (5,25) is followed by x 6 and is kept, giving (5,3),(5,20),(5,25).
        // When both ends have equal y, neither changes.
        if (ay[index1] < ay[index2])
        {
         if (p.Y < ay[index1])
          ay[index1] = p.Y;
         else
          if (p.Y> ay[index2])
           ay[index2] = p.Y;
        }
        else
         if (ay[index1] > ay[index2])
         {
          if (p.Y< ay[index2])
           ay[index2] = p.Y;
          else
           if (p.Y> ay[index1])
            ay[index1] = p.Y;
         }         
       }
      }
     }
    }
    if (!SkipPoint)
    {
     ax.Add(list[i].X);
     ay.Add(list[i].Y);
    }
   }

   Point[] pts = new Point[ax.Count];
   for (int i = 0; i < ax.Count; i++)
    pts[i] = new Point(ax[i], ay[i]);

   return pts;
  }
  
  /// <summary>
  /// Draws both diagonals of rect from corner to corner, using Right and Bottom.
  /// </summary>
  public static void DrawCross(this Graphics g, Pen pen, Rectangle rect)
  {
   g.DrawLine(pen, rect.Left, rect.Top, rect.Right, rect.Bottom);
   g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Top);
  }  
 }
}
