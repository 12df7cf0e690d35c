/*
 * Defines a vision pipeline that holds a list of processing stages, runs them against one shared
 * working image, and looks up stage parameters, output images and output objects by stage name or
 * index. Process sorts the stages by Order, keeps at most twelve, and calls each enabled stage
 * with the pipeline itself. Each stage reads the working image back through GetWorkingMat. The
 * pipeline records a time for each stage and a total. Each stage keeps its output in a Result,
 * which also turns its image into a WPF bitmap for display. Two JSON converters read a stage
 * object's ClassStageEnum field to pick the concrete stage class, and CVStage is bound to
 * StageConverter through its attribute.
 */
using DataTypes.Enums;

using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using OpenCvSharp;

using PropertyTools.DataAnnotations;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Xml.Serialization;

using DataTypes;

using Global;

using Newtonsoft.Json;

using Visions.stages;

namespace Visions
{
	/// <summary>
	/// 工具类
	/// </summary>
	public static class Tools
	{
		/// <summary>
		/// 获取命名空间
		/// </summary>
		public static string GetNamespace() => System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;
	}

	/// <summary>
	/// 视觉流程集
	/// </summary>

	[Serializable]
	[XmlInclude(typeof(CVStage))]
	[XmlInclude(typeof(CVPipeline))]
	[XmlInclude(typeof(FindContours))]
	[XmlInclude(typeof(ThresHold))]
	[XmlInclude(typeof(DrawContours))]
	[XmlInclude(typeof(MatchTPL))]
	[XmlInclude(typeof(FitRect))]
	[XmlInclude(typeof(FitRectHV))]
	[XmlInclude(typeof(FitEllipse))]
	[XmlInclude(typeof(Org))]
	[XmlInclude(typeof(Diff))]
	[XmlInclude(typeof(GaussianBlur))]
	[XmlInclude(typeof(Canny))]
	[XmlInclude(typeof(Erode))]
	[XmlInclude(typeof(Dilate))]
	[XmlInclude(typeof(Blur))]
	[XmlInclude(typeof(MedianBlur))]
	public class CVPipeline : BaseNotifible, IDisposable
	{
		#region Fields

		/// <summary>
		/// Backing field for WorkMat; it starts as an empty Mat, so GetWorkingMat returns its
		/// 640x480 placeholder until an image is assigned.
		/// </summary>
		private Mat mat = new Mat();

		#endregion Fields

		#region Properties

		/// <summary>
		/// 各单步
		/// </summary>
		public List<CVStage> Stages { get; set; }

		/// <summary>
		/// 处理中图片
		/// </summary>
		[JsonIgnore]
		public Mat WorkMat { get => mat; set { mat = value; } }

		/// <summary>
		/// 显示图片
		/// </summary>
		[JsonIgnore]
		public Mat DrawMat { get; set; }

		/// <summary>
		/// 中间对象
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, object> WorkingModel { get; set; }

		/// <summary>
		/// 处理总时间
		/// </summary>
		[JsonIgnore]
		public long TotalProcessingTime { get; set; }

		/// <summary>
		/// 调试
		/// </summary>
		/// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
		[JsonIgnore]
		public bool debug = false;

		#endregion Properties

		#region Constructors

		public CVPipeline()
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// 设置参数
		/// </summary>
		public bool SetParam(int idx, string parname, object val)
		{
			// An index past the last stage returns false: with 3 stages, idx 3 fails and idx 2
			// reaches the third stage; the stage's own setParam then looks up the property name.
			if (idx > (Stages.Count - 1)) return false;
			return Stages[idx].setParam(parname, val);
		}

		/// <summary>
		/// 设置参数
		/// </summary>
		public bool SetParam(string stagename, string parname, object val)
		{
			// Only the first stage whose Name matches receives the value; later stages with the
			// same name are never touched.
			if (Stages.Where(t => t.Name == stagename).Count() > 0)
			{
				bool bv;
				// Exceptions become false here, so the single debug log below covers every kind of
				// failed set.
				try
				{
					bv = Stages.Where(t => t.Name == stagename).First().setParam(parname, val);
				}
				catch (Exception ex)
				{
					bv = false;
				}
				if (!bv)
				{
					Logger.Debug($"设置视觉步骤{stagename},参数{parname},值{val}出错", "smt");
				}
				return bv;
			}
            else
            {
				// An unknown stage name is logged the same way as a failed set.
				Logger.Debug($"设置视觉步骤{stagename},参数{parname},值{val}出错", "smt");
				return false;
            }
		}

		/// <summary>
		/// 按名称获取处理中间变量
		/// </summary>
		public object GetWorkingObj(string StageName, string param = null)
		{
			try
			{
				// The first stage with the requested name supplies its Obj; no matching stage, a
				// missing key, or a null Obj with a key requested all throw and land in the catch,
				// so callers get null in each of these cases.
				List<Dictionary<string, object>> ret = Stages.Where(t => t.Name == StageName).Select(t => t.Result.Obj).ToList();
				if (param == null) return ret[0];
				else return ret[0][param];
			}
			catch { }
			return null;
		}

		/// <summary>
		/// 按流水线中序号获取处理中间变量
		/// </summary>
		public object GetWorkingObj(int StageIndex, string param = null)
		{
			try
			{
				// An index out of range, a null Result, a null Obj with a key requested, or a
				// missing key all end in the catch and give null.
				Dictionary<string, object> ret = Stages[StageIndex].Result.Obj;
				if (param == null) return ret;
				else return ret[param];
			}
			catch { }
			return null;
		}

		/// <summary>
		/// 获取指定步骤输出 缺省输出指向流水线原图
		/// </summary>
		public Mat GetWorkingMat(string StageName = null)
		{
			// With no name, the pipeline's input image is returned; stages read it here and may
			// change it in place, as Blur does.
			if (StageName == null)
			{
				if (WorkMat == null || (WorkMat.Cols == 0) || (WorkMat.Rows == 0))
				{
					// A missing or empty working image yields a new blank 640x480 single-channel
					// 8-bit Mat, so a stage always gets an image; this placeholder is not stored
					// back in WorkMat.
					return new Mat(new Size(640, 480), MatType.CV_8UC1);
				}
				else return WorkMat;
			}
			else
			{
				// With a name, the first matching stage's Result.Image is returned, which can be
				// null if that stage has not produced an image; an unknown name gives null.
				var rets = Stages.Where(t => t.Name == StageName).Select(t => t.Result.Image).ToList();
				if (rets.Count > 0)
				{
					return rets.First();
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// 获取参数
		/// </summary>
		public object GetParam(string stagename, string parname)
		{
			// Reads a property of the first stage with the given name by reflection; an unknown
			// stage or property gives null.
			if (Stages.Where(t => t.Name == stagename).Count() > 0)
			{
				return Stages.Where(t => t.Name == stagename).First().getParam(parname);
			}
			return null;
		}

		/// <summary>
		/// 处理
		/// </summary>
		public Result Process()
		{
			// The total is reset on each run, so TotalProcessingTime is the sum for this call
			// only.
			TotalProcessingTime = 0;

			long t0 = 0;
			Stopwatch sw = new Stopwatch();
			// The sorted list replaces Stages, so later index-based calls such as SetParam(int)
			// and GetWorkingObj(int) see stages in Order; OrderBy is stable, so stages with equal
			// Order keep their list order.
			Stages = Stages.OrderBy(x => x.Order).ToList();
			// A longer list is cut to its first twelve stages by Order, and the cut list is stored
			// in Stages, so the dropped stages leave the pipeline rather than only being skipped.
			if (Stages.Count() >12)
			{
				Logger.Debug($"流程超长{Stages.Count()},进行裁剪前12", "smt");
				Stages = Stages.Take(12).ToList();
            }
			Stages.ForEach(stage =>
			{
				// The stopwatch restarts for every stage, so a disabled stage still gets a
				// near-zero ProcessTime and adds it to the total.
				sw.Restart();
				t0 = 0;
				if (stage != null)
				{
					if (stage.Enabled)
					{
						// A stage failure is only logged, so later stages still run on whatever
						// the working image and earlier results hold at that point.
						try	{ stage.Process(this); 	}
						catch (Exception ex) { Logger.Debug(ex.StackTrace, "smt"); }
					}
				}
				sw.Stop();
				t0 = sw.ElapsedMilliseconds;
				stage.Result.ProcessTime = t0;
				TotalProcessingTime += t0;
			});

			// The result is from the enabled stage with the highest Order; if no stage is enabled
			// it is null.
			return Stages.Where(x=>x.Enabled).OrderBy(x=> x.Order).LastOrDefault()?.Result;
		}



		/// <summary>
		/// Releases each stage's output image and the working image, and clears each stage's output
		/// object; the stage list itself is kept.
		/// </summary>
		public void Dispose()
		{
			Stages.ForEach(s =>
			{
				if (s.Result != null)
				{
					if (s.Result.Image != null)
					{
						s.Result.Image.Release();
					}
					s.Result.Obj = null;
				}
			});
			if (WorkMat != null)
			{
				WorkMat.Release();
			}
		}
		#endregion Methods
	}

	/// <summary>
	/// 视觉算法执行对象
	/// </summary>
	public class Result : BaseNotifible
	{
		#region Fields

		/// <summary>
		/// Starts as an empty dictionary, so SetModelValue can add keys before any Obj is assigned;
		/// a stage may replace it with null, as Blur does.
		/// </summary>
		private Dictionary<string, object> obj = new Dictionary<string, object>();
		private Mat image;
		private long processTime;
		private System.Windows.Media.Imaging.BitmapSource bmp;

		#endregion Fields

		#region Methods

		/// <summary>
		/// Frees a GDI object; the Image setter uses it to release the HBITMAP it creates for each
		/// new image.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		#endregion Methods

		#region Properties

		/// <summary>
		/// 图片输出
		/// </summary>
		public Mat Image { get => image; set
			{
				// The new Mat is stored and change-notified first; only an image with positive
				// width then builds a display copy, going from Mat to GDI+ Bitmap to HBITMAP to a
				// WPF BitmapSource on BMP, so an empty Mat leaves the previous BMP in place.
				UpdateProperty(ref image, value);
				if (value.Width > 0)
				{
					System.Drawing.Bitmap bitmap = OpenCvSharp.Extensions.BitmapConverter.ToBitmap(value);
					IntPtr hBitmap = bitmap.GetHbitmap();
					try
					{
						BMP = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new System.Windows.Int32Rect(0, 0, 0, 0), System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
					}
					finally
					{
						// The GDI handle from GetHbitmap must be freed by hand or each image leaks
						// a GDI object; the bitmap it came from is freed too.
						DeleteObject(hBitmap);
						bitmap.Dispose();
					}
				}

			}
		}

		/// <summary>
		/// WPF-ready copy of Image, refreshed by the Image setter; bound views are notified through
		/// UpdateProperty.
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource BMP
		{
			get => bmp;
			set
			{
				UpdateProperty(ref bmp, value);
			}
		}

		/// <summary>
		/// 业务对象输出
		/// </summary>
		public Dictionary<string, object> Obj { get => obj; set => UpdateProperty(ref obj, value); }

		/// <summary>
		/// 耗时
		/// </summary>
		public long ProcessTime
		{
			get => processTime; set => UpdateProperty(ref processTime, value);
		}

		#endregion Properties

		#region Constructors

		public Result()
		{
		}

		/// <summary>
		/// Assigns through the properties, so a non-empty mat also builds BMP here.
		/// </summary>
		public Result(Mat mat, Dictionary<string, object> model, long t = 0)
		{
			Image = mat;
			Obj = model;
			ProcessTime = t;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// 设置变量
		/// </summary>
		public void SetModelValue(string param, object val)
		{
			// Adds the key or overwrites it, so setting the same key twice keeps only the last
			// value.
			if (Obj.ContainsKey(param))
			{
				Obj[param] = val;
			}
			else
			{
				Obj.Add(param, val);
			}
		}

		/// <summary>
		/// 获取变量值
		/// </summary>
		public object GetModelValue(string param)
		{
			// A null Obj or a missing key returns null rather than throwing, so a null result
			// can't be told apart from a stored null.
			if (Obj != null && Obj.ContainsKey(param))
			{
				return Obj[param];
			}
			return null;
		}

		#endregion Methods
	}

	//https://stackoverflow.com/questions/12112471/newtonsoft-json-parsing-objects-from-abstract-classes-and-interfaces

	public class StageConverter2 : Newtonsoft.Json.JsonConverter
	{
		/// <summary>
		/// Claims only the exact CVStage type, not its subclasses, so it applies where a property
		/// or element is declared as CVStage.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return (objectType == typeof(CVStage));
		}

		public override object ReadJson(
			Newtonsoft.Json.JsonReader reader,
			Type objectType,
			object existingValue,
			Newtonsoft.Json.JsonSerializer serializer)
		{
			// The whole object is buffered into a JObject so its ClassStageEnum field can be read
			// before the concrete stage is chosen; that class is then filled from the same
			// JObject.
			JObject jsonObject = JObject.Load(reader);
			var contact = jsonObject["ClassStageEnum"];
			var val = contact.ToObject<DataTypes.Enums.ClassStageEnum>();

			switch (val)

			{
				case DataTypes.Enums.ClassStageEnum.ThresHold:
					return jsonObject.ToObject<Visions.stages.ThresHold>(serializer);

				case DataTypes.Enums.ClassStageEnum.Org:
					return jsonObject.ToObject<Visions.stages.Org>(serializer);

				case DataTypes.Enums.ClassStageEnum.MedianBlur:
					return jsonObject.ToObject<Visions.stages.MedianBlur>(serializer);

				case DataTypes.Enums.ClassStageEnum.MatchTPL:
					return jsonObject.ToObject<Visions.stages.MatchTPL>(serializer);

				case DataTypes.Enums.ClassStageEnum.GaussianBlur:
					return jsonObject.ToObject<Visions.stages.GaussianBlur>(serializer);

				case DataTypes.Enums.ClassStageEnum.FitRectHV:
					return jsonObject.ToObject<Visions.stages.FitRectHV>(serializer);

				case DataTypes.Enums.ClassStageEnum.FitRect:
					return jsonObject.ToObject<Visions.stages.FitRect>(serializer);

				case DataTypes.Enums.ClassStageEnum.FitEllipse:
					return jsonObject.ToObject<Visions.stages.FitEllipse>(serializer);

				case DataTypes.Enums.ClassStageEnum.FindContours:
					return jsonObject.ToObject<Visions.stages.FindContours>(serializer);

				case DataTypes.Enums.ClassStageEnum.Erode:
					return jsonObject.ToObject<Visions.stages.Erode>(serializer);

				case DataTypes.Enums.ClassStageEnum.DrawContours:
					return jsonObject.ToObject<Visions.stages.DrawContours>(serializer);

				case DataTypes.Enums.ClassStageEnum.Dilate:
					return jsonObject.ToObject<Visions.stages.Dilate>(serializer);

				case DataTypes.Enums.ClassStageEnum.Diff:
					return jsonObject.ToObject<Visions.stages.Diff>(serializer);

				case DataTypes.Enums.ClassStageEnum.Canny:
					return jsonObject.ToObject<Visions.stages.Canny>(serializer);

				case DataTypes.Enums.ClassStageEnum.Blur:
					return jsonObject.ToObject<Visions.stages.Blur>(serializer);
				case DataTypes.Enums.ClassStageEnum.SIFTMatcher:
					return jsonObject.ToObject<Visions.stages.SIFTMatcher>(serializer);
				// A ClassStageEnum value without a case here yields null instead of a stage.
				default:
					break;
			}
			return null;
		}

		public override void WriteJson(
			Newtonsoft.Json.JsonWriter writer,
			object value,
			Newtonsoft.Json.JsonSerializer serializer)
		{
			// Writing uses the serializer's normal output for the runtime type, which includes the
			// public ClassStageEnum property that reading depends on.
			serializer.Serialize(writer, value);
		}
	}

	//https://github.com/JamesNK/Newtonsoft.Json/issues/1151

	public class StageConverter : Newtonsoft.Json.Converters.CustomCreationConverter<CVStage>
	{
		/// <summary>
		/// Carries the stage kind from ReadJson to Create, so reads through one instance of this
		/// converter have to run one at a time.
		/// </summary>
		private DataTypes.Enums.ClassStageEnum _currentObjectType;

		public override object ReadJson(
			Newtonsoft.Json.JsonReader reader,
			Type objectType,
			object existingValue,
			Newtonsoft.Json.JsonSerializer serializer)
		{
			// The token is read whole so that ClassStageEnum can be checked; then a fresh reader
			// over it goes to the base class, which calls Create and fills in the new stage.
			var obj = Newtonsoft.Json.Linq.JToken.ReadFrom(reader);
			// A JSON null or an object without properties gives null instead of a stage.
			if (!obj.HasValues)
			{
				return null;
			}
			_currentObjectType = obj["ClassStageEnum"].ToObject<DataTypes.Enums.ClassStageEnum>();
			return base.ReadJson(
				obj.CreateReader(),
				objectType,
				existingValue,
				serializer);
		}

		public override CVStage Create(Type objectType)
		{
			switch (_currentObjectType)
			{
				case DataTypes.Enums.ClassStageEnum.ThresHold:
					return new Visions.stages.ThresHold();

				case DataTypes.Enums.ClassStageEnum.Org:
					return new Visions.stages.Org();

				case DataTypes.Enums.ClassStageEnum.MedianBlur:
					return new Visions.stages.MedianBlur();

				case DataTypes.Enums.ClassStageEnum.MatchTPL:
					return new Visions.stages.MatchTPL();

				case DataTypes.Enums.ClassStageEnum.GaussianBlur:
					return new Visions.stages.GaussianBlur();

				case DataTypes.Enums.ClassStageEnum.FitRectHV:
					return new Visions.stages.FitRectHV();

				case DataTypes.Enums.ClassStageEnum.FitRect:
					return new Visions.stages.FitRect();

				case DataTypes.Enums.ClassStageEnum.FitEllipse:
					return new Visions.stages.FitEllipse();

				case DataTypes.Enums.ClassStageEnum.FindContours:
					return new Visions.stages.FindContours();

				case DataTypes.Enums.ClassStageEnum.Erode:
					return new Visions.stages.Erode();

				case DataTypes.Enums.ClassStageEnum.DrawContours:
					return new Visions.stages.DrawContours();

				case DataTypes.Enums.ClassStageEnum.Dilate:
					return new Visions.stages.Dilate();

				case DataTypes.Enums.ClassStageEnum.Diff:
					return new Visions.stages.Diff();

				case DataTypes.Enums.ClassStageEnum.Canny:
					return new Visions.stages.Canny();

				case DataTypes.Enums.ClassStageEnum.Blur:
					return new Visions.stages.Blur();
				case DataTypes.Enums.ClassStageEnum.SIFTMatcher:
					return new Visions.stages.SIFTMatcher();
                default:
                    break;
            }
            // Unknown kinds throw here, whereas StageConverter2 returns null for them.
            throw new NotSupportedException($"不支持的视觉步骤类型{_currentObjectType}");
        }
	}

	/// <summary>
	/// 视觉算法单步基类
	/// </summary>
	[JsonConverter(typeof(StageConverter))]
	public abstract class CVStage : BaseNotifible
	{
		#region Fields

		/// <summary>
		/// A new stage is enabled and has Order 1 by default.
		/// </summary>
		private bool enabled = true;
		private int order = 1;

		#endregion Fields

		#region Constructors

		protected CVStage()
		{
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// 识别算法模块名称
		/// </summary>
		public abstract string Name { get; set; }

		/// <summary>
		/// Read-only discriminator that JSON reading uses to choose the concrete stage class.
		/// </summary>
		[DisplayName("CGE")]
		public abstract ClassStageEnum ClassStageEnum { get; }

		/// <summary>
		/// 处理
		/// </summary>
		public abstract void Process(CVPipeline cVPipeline);

		/// <summary>
		/// 执行结果
		/// </summary>
		[JsonIgnore]
		public Result Result { get; set; } = new Result();

		/// <summary>
		/// 步骤启用
		/// </summary>
		[DisplayName("启用")]
		public bool Enabled
		{
			get => enabled;set => UpdateProperty(ref enabled, value);
		}

		/// <summary>
		/// 步骤顺序
		/// </summary>
		[DisplayName("顺序")]
		public int Order
		{
			get => order; set => UpdateProperty(ref order, value);
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// 按步骤属性名更改属性值
		/// </summary>
		public bool setParam(string par, object val)
		{
			try
			{
				// Looks up a public property on the runtime type by exact, case-sensitive name: on
				// Blur, setParam("width", 5) sets the kernel width and setParam("Width", 5)
				// returns false; a value SetValue rejects, such as one of the wrong type, also
				// returns false.
				System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();
                if (properties.Where(t => t.Name == par).Count() == 0)
                {
					return false;
				}
				properties.Where(t => t.Name == par).First().SetValue(this, val);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 获取属性值
		/// </summary>
		public object getParam(string par)
		{
			try
			{
				// Same lookup as setParam; null means either no such property or a failed read.
				System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();
				if (properties.Where(t => t.Name == par).Count() == 0)
				{
					return null;
				}
				return properties.Where(t => t.Name == par).First().GetValue(this);
			}
			catch
			{
				return null;
			}
		}

		#endregion Methods
	}
}
