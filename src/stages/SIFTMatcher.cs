/*
 * Stage that estimates the rotation between the working image and a stored template by matching
 * ORB features. In training mode it first writes the working image to ModelPath and uses a copy as
 * the template; otherwise it reads the template from ModelPath as grayscale. Differences in
 * matched keypoint angles that fall within MinAngle..MaxAngle are averaged into the Angle output.
 * The output image is the working image with its keypoints drawn.
 */
using DataTypes;
using DataTypes.Enums;

using OpenCvSharp;

using PropertyTools.DataAnnotations;

namespace Visions.stages
{
	public class SIFTMatcher : CVStage
	{
		#region Properties

		string name = "SIFTMatcher";
		/// <summary>
		/// 步骤名称
		/// </summary>
		[DisplayName("步骤名称")]
		public override string Name
		{
			get { return name; }
			set { UpdateProperty(ref name, value); }
		}
		double maxAngle = 0.1;
		[DisplayName("最大角度")]
		[Slidable(0, 255, 1, 1)]
		public double MaxAngle
		{
			get { return maxAngle; }
			set { UpdateProperty(ref maxAngle, value); }
		}
		double minAngle = -0.1;
		[DisplayName("最小角度")]
		[Slidable(0, 255, 1, 1)]
		public double MinAngle
		{
			get { return minAngle; }
			set { UpdateProperty(ref minAngle, value); }
		}

		bool isTrain = false;
		[DisplayName("训练")]
		[CheckableItems("训练模式", "")]
		public bool IsTrain
		{
			get { return isTrain; }
			set { UpdateProperty(ref isTrain, value); }
		}
		string modelPath = "";
		[DisplayName("模板名称")]
		[OutputFilePath(".bmp")]
		public string ModelPath
		{
			get { return modelPath; }
			set { UpdateProperty(ref modelPath, value); }
		}
		#endregion Properties
		public override ClassStageEnum ClassStageEnum => ClassStageEnum.SIFTMatcher;

		public override void Process(CVPipeline cVPipeline)
		{
			var mat1 = cVPipeline.GetWorkingMat();
			Mat mat2;
			if (IsTrain)
			{
				Cv2.ImWrite(ModelPath, mat1);
				mat2 = mat1.Clone();
					
			}
            else
            {
				mat2 = Cv2.ImRead(ModelPath, ImreadModes.Grayscale);
			}
			Mat mat3 = new Mat(new Size( mat1.Cols,mat1.Rows),MatType.CV_8UC3);

			// Up to 500 ORB features per image, matched by brute force with Hamming distance and
			// no cross check, so each working-image descriptor gets its nearest template
			// descriptor.
			ORB orb = ORB.Create(500, 1.2f, 8, 31, 0, 2, ORBScoreType.Harris, 31);


			KeyPoint[] keyPoints1 = new KeyPoint[0], keyPoints2= new KeyPoint[0];
			Mat desc1 = new Mat(), desc2 = new Mat();
			BFMatcher matcher = new BFMatcher(NormTypes.Hamming, false);

			orb.DetectAndCompute(mat1, null, out keyPoints1,  desc1, false);
			orb.DetectAndCompute(mat2, null, out keyPoints2, desc2, false);


			Cv2.DrawKeypoints(mat1, keyPoints1, mat3, new Scalar(255, 0, 0));
			

			DMatch[] matches = matcher.Match(desc1, desc2);

			float sumV =0;
			
			int hitcnt = 0;
			float val = 0f;
			for (int i = 0; i < matches.Length; i++)
			{
				 // Template minus working keypoint angle, in degrees; with the default range
				 // -0.1..0.1, a difference of 0.05 counts and one of 2 does not.
				 val = keyPoints2[matches[i].TrainIdx].Angle - keyPoints1[matches[i].QueryIdx].Angle;
				if (val <= MaxAngle && val >= MinAngle)
				{
					hitcnt++;
					sumV += val;
				}
			}
			
			Result.Image = mat3.Clone();

			// When no match falls in range, Angle keeps whatever value an earlier run stored.
			if(hitcnt> 0)
				Result.SetModelValue("Angle", sumV / hitcnt);
			// The detector, the matcher and the Mats made in this run are native; free them each run.
			orb.Dispose(); matcher.Dispose(); desc1.Dispose(); desc2.Dispose(); mat2.Dispose(); mat3.Dispose();

		}
	}
}
