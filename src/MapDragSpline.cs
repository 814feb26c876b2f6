using UnityEngine;

public class MapDragSpline : MapDragLinear 
{	
	public SplineBase	path ;
	public float		bufferDistance ;
	
	[HideInInspector] public float			normalizedPositionInPath = 0f;

	float				pathStartPos ;
	float				pathEndPos ;
	float				pathLengthZ ;

	public float			zSampleFreq = 20f ;
	[SerializeField, HideInInspector]
	private AnimationCurve	zCurve ;		// Input is progress over path, output is Z position.
	
	public bool				followProgress;

	protected override void Start() {
		base.Start() ;
		
		pathStartPos =	path.PositionAtDistancePrecise(0).z ;
		pathEndPos =	path.PositionAtDistancePrecise(path.Length).z ;
		pathLengthZ =	Mathf.Abs(pathEndPos - pathStartPos) ;
		
		PopulatePosArray() ;
	}

	protected override void Update () {
	}
	
	void	PopulatePosArray() {
		// One sample every zSampleFreq units of Z, ends included: a Z span of 100 with a step of
		// 20 gives 6 samples.
		int numZSamples = Mathf.FloorToInt(pathLengthZ /zSampleFreq) +1;
		int prevPointIndex = 0 ;
		for (int i = 0; i < numZSamples; i++) {
			// prevPointIndex carries over between samples, so the path is walked forward once in
			// total.
			while(Mathf.Abs(path.PositionAtDistance(prevPointIndex).z - pathStartPos) < zSampleFreq * i) {
				prevPointIndex ++ ;
			}
			// Key time is the path distance reached, and its value is the target Z.
			zCurve.AddKey(prevPointIndex, pathStartPos + Mathf.Sign(pathEndPos - pathStartPos) * zSampleFreq * i) ;
		}
		
	}
}
