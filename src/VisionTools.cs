/*
 * Offers two helpers. GetCVStages builds one instance of each stage type found in the stages
 * namespace of this assembly. Coord turns a vision offset and a measured angle into a rotation
 * correction, and returns the offset rotated by that correction.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using DataTypes.Enums;
using Newtonsoft.Json;
using DataTypes;
using Global;
using OpenCvSharp.Extensions;
using PropertyTools.DataAnnotations;
using ColumnAttribute = PropertyTools.DataAnnotations.ColumnAttribute;
using DisplayNameAttribute = PropertyTools.DataAnnotations.DisplayNameAttribute;

namespace Visions
{
    /// <summary>
    /// 视觉识别工具
    /// </summary>
    public static class VisionTools
    {
        /// <summary>
        /// 获取可用视觉单步对象
        /// </summary>
        public static ObservableCollection<CVStage> GetCVStages()
        {
            var ret = new ObservableCollection<CVStage>();
            Assembly asm = Assembly.GetExecutingAssembly();
            var ns = Tools.GetNamespace()+".stages";
            foreach (Type type in asm.GetTypes())
            {
                // Types are matched by namespace prefix, and each is cast to CVStage and made with
                // its parameterless constructor; type names containing an underscore are left out.
                if (type.FullName.StartsWith(ns) && !type.FullName.Contains("_"))//排除名称含下划线的类型
                {
                    ret.Add((CVStage)asm.CreateInstance(type.FullName));
                }
            }
        
            return ret;
        }
        /// <summary>
        /// In non-sec mode the angle is RM (the target's part beyond whole 90s) plus BoardAngle
        /// minus LA, with LA shifted down by 90 when above 45, then plus RT; e.g. TargetAngle 135,
        /// BoardAngle 0, VA 60 gives RM 45, RT 90, LA -30, RF 75 and Angle 165.
        /// </summary>
        public static Location Coord(decimal VX, decimal VY, decimal VA, decimal deltaY, decimal TargetAngle = 0, decimal BoardAngle = 0, bool sec = false)
        {
            decimal LA = VA;
            Location location = new Location();
            decimal RF;
            //计算如下：
            //坐标系最终是根据板坐标系的方向确定，闭环控制：是把元件的中心旋转至和板坐标系方向重合；
            //开环控制：用识别到的角度和贴装元件目标角度进行叠加处理，
            //并且需要判断贴装前的元件角度与板坐标系角度的方向是顺时针的还是逆时针的来确定余数处理的方式
            //是+90还是-90， 才可以保证贴装后方向是正确的

            //加入Remainder的计算处理 RM代表目标角度TargetAngle 除以90 的余数， 如目标角度是45度， 那么余数是 45
            decimal RM = TargetAngle % 90;
            decimal RT = TargetAngle - RM;
            if (!sec)
            {
                //-- 存在RA为90 或者-90 度的特殊情况， 计算处理要区别处理，
                if ((LA <= 45))
                {
                    RF = RM + BoardAngle - LA;
                }
                else
                {
                    //--LA大于45度时， 判断LA应该按90还是按-90度来修正， 主要是因为旋转90度和-90的时候，元件中的 +号 图案，看起来的效果是不一样的
                    LA = LA - 90;
                    RF = RM + BoardAngle - LA;
                }


                location.Angle = RF + RT;
            }
            else
            {
                // In sec mode RT is dropped and only the remainder is kept; C# % keeps the sign of
                // the left side, so RM 30, BoardAngle 0, VA 100 gives -70, which the step below
                // turns into 20.
                decimal RMM = (RM + BoardAngle - LA) % 90;
                // Folds the correction into about -45..45 by a whole 90, e.g. 60 becomes -30.
                if (RMM > 45) { RMM = RMM - 90; }
                else if (RMM < -45)
                {
                    RMM = 90 + RMM;
                }
                location.Angle = RMM;
            }

            // deltaY is taken off Y first; the offset is then rotated about the origin by
            // location.Angle degrees, keeping the length that Location.Distance reports.
            VY = VY - deltaY;
            // #计算矢量的角度， 弧度制表示， 
            double LRA = Math.Atan2((double)VY, (double)VX);
            //        #LRB是原来的角度和目标角度之间的弧度差， 同时减去RAD的角度才是，元件需要修正的弧度
            double LRB = LRA + (double)location.Angle * Math.PI / 180;
            //        #距离不变， 通过角度计算x,y坐标
            decimal LRD = new Location(VX, VY).Distance();

            location.Y = (decimal)Math.Sin(LRB) * LRD;
            location.X = (decimal)Math.Cos(LRB) * LRD;
            return location;
        }

    }

   
}
