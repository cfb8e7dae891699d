#region using

using System.Diagnostics.CodeAnalysis;

#endregion using

namespace Ralvidor.CommonData
{
  /// <summary>
  /// Базовый класс для матрицы
  /// </summary>
  public class MatrixBase
  {
    /// <summary>
    /// Конструктор матрицы
    /// </summary>
    /// <param name="Rows">Количество строк</param>
    /// <param name="Cols">Количество столбцов</param>
    public MatrixBase(int Rows, long Cols)
    {
      SetDimensions(Rows, Cols);
    }

    /// <summary>
    /// Конструктор матрицы
    /// </summary>
    public MatrixBase()
    {
    }

    /// <summary>
    /// Количество строк в матрице
    /// </summary>
    protected int rows;
    /// <summary>
    /// Количество строк в матрице
    /// </summary>
    public int Rows
    {
      get { return rows; }
    }

    /// <summary>
    /// Длина строки (количество столбцов) в матрице
    /// </summary>
    protected long cols;
    /// <summary>
    /// Длина строки (количество столбцов) в матрице
    /// </summary>
    public long Cols
    {
      get { return cols; }
    }

    /// <summary>
    /// Размер матрицы
    /// </summary>
    public long Size
    {
      get
      {
        // rows is widened to long before multiplying, so the product does not overflow int.
        return rows * cols;
      }
    }

    /// <summary>
    /// Задает размеры матрицы (количество строк и количество столбцов)
    /// </summary>
    /// <param name="Rows">Количество строк</param>
    /// <param name="Cols">Количество столбцов</param>
    public virtual void SetDimensions(int Rows, long Cols)
    {
      // The dimensions change only when they differ; subclasses also reset strides or storage
      // here.
      if (Rows != this.rows || Cols != this.cols)
      {
        this.rows = Rows;
        this.cols = Cols;
      }
    }

    /// <summary>
    /// Преобразует объект в строку
    /// </summary>
    /// <returns>Строка символов</returns>
    public override string ToString()
    {
      return "";
    }
  }


  public class DataMatrixBase : MatrixBase
  {
    public DataMatrixBase(int Rows, long Cols)
      : base(Rows, Cols)
    {
    }

    public DataMatrixBase()
    {
    }



    /// <summary>
    /// Смещение до новой строки (в байтах)
    /// </summary>
    protected int shortStride;

    /// <summary>
    /// Смещение до новой строки (в байтах)
    /// </summary>
    public int ShortStride
    {
      get { return shortStride; }
    }

    /// <summary>
    /// Смещение до следующей строки(в байтах)
    /// </summary>
    protected int longStride;

    /// <summary>
    /// Смещение до следующей строки(в байтах)
    /// </summary>
    public int LongStride
    {
      get { return longStride; }
    }

    public void CheckStrides(int TSize)
    {
      // A zero stride means unset. Strides are filled in lazily from the element size TSize, so
      // call this before using them.
      if (shortStride == 0)
      {
        shortStride = TSize;
      }
      if (longStride == 0)
      {
        // Row stride in bytes equals element size times column count, for example 4-byte samples ×
        // 250 columns = 1000. The cast truncates if that exceeds int.
        longStride = (int)(TSize * Cols);
      }
    }

    /// <summary>
    /// Время начала буфера матрицы ЭЭГ
    /// </summary>
    public long TickStart;

    /// <summary>
    /// Время конца буфера матрицы ЭЭГ
    /// </summary>
    public long TickStop;

    /// <summary>
    /// Время начала матрицы ЭЭГ, которую можно использовать для безопастно
    /// </summary>
    public long SafeBoundTickStart;

    /// <summary>
    /// Время конца матрицы ЭЭГ, которую можно использовать для безопастно
    /// </summary>
    public long SafeBoundTickStop;

    /// <summary>
    /// Время начала наблюдения
    /// </summary>
    public long ObserveTickOrigin;

    /// <summary>
    /// Количество тиков в наблюдении
    /// </summary>
    public long ObserveTickCount;


    public virtual void Destroy()
    {
    }


    public override void SetDimensions(int Rows, long Cols)
    {
      if (Rows != this.rows || Cols != this.cols)
      {
        this.rows = Rows;
        this.cols = Cols;
        // Strides depend on Cols, so they are cleared to be recomputed by CheckStrides.
        shortStride = 0;
        longStride = 0;
      }
    }

    public override string ToString()
    {
      return Rows.ToString() + "x" + Cols.ToString() + " " + TickStart.ToString() + "-" + TickStop.ToString();
    }
  }

  /// <summary>
  /// Класс матрица
  /// </summary>
  public class DataMatrix<T> : DataMatrixBase
  {
    public DataMatrix(int Rows, long Cols)
      : base(Rows, Cols)
    { }

    public DataMatrix()
    { }

    #region Data

    /// <summary>
    /// Отсчеты
    /// </summary>
    public volatile T[] data;

    #endregion Data

    /// <summary>
    /// Уничтожает содержимое объекта матрицы
    /// </summary>
    public override void Destroy()
    {
      data = null;
    }

    /// <summary>
    /// Очищает данные объекта
    /// </summary>
    public void Clear()
    {
      // Throws if data is null, which is the case after Destroy or when the parameterless
      // constructor was used.
      for (int ii = 0; ii < data.Length; ii++)
        data[ii] = default(T);
    }

    /// <summary>
    /// Задает размеры матрицы (количество строк и количество столбцов) и выделяет памяти для записи отсчетов ЭЭГ
    /// </summary>
    /// <param name="Rows">Количество строк</param>
    /// <param name="Cols">Количество столбцов</param>
    public override void SetDimensions(int Rows, long Cols)
    {
      // Storage is also allocated when data is missing even with unchanged sizes, so this call
      // restores a matrix after Destroy.
      if (this.data == null || Rows != this.rows || Cols != this.cols)
      {
        this.rows = Rows;
        this.cols = Cols;
        // The old samples are discarded, not copied; the new array holds default(T).
        data = new T[Rows * Cols];
        shortStride = 0;
        longStride = 0;
      }
    }
  }
}
