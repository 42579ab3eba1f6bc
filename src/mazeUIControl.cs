/*
 * Runs a small maze quiz. The role walks from waypoint to waypoint and stops at each one listed in
 * questions to show two answer buttons. Answer A continues the walk; answer B sends the role into
 * a trap and ends the game. Update drives all movement from the flags that NextWayPoint and the
 * answer handlers set, and Retry returns every field to its starting value.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class mazeUIControl : MonoBehaviour {

	// waypoints of the role
	public List<Vector2> listWayPoints;

	// role obj
	public GameObject role;

	int targetWayPoint;
	/// <summary>
	/// -1 means no waypoint has been reached yet, so Update starts walking toward waypoint 0.
	/// </summary>
	int currentWayPoint = -1;
	/// <summary>
	/// Waypoint indexes where a question is asked, in walking order.
	/// </summary>
	public int[] questions = new int[]{2, 6};
	int currentQuestion;
	bool readyQuestion;

	// questions
	public Button btnAnswer1_B;
	public Button btnAnswer1_A;
	public Button btnRetry;
	public Button BtnBack;

	// default speed of the role
	public float moveSpeed = 0.1f;

	bool isWrongAnswer;
	bool waitForAnswer;

	// trap installed
	GameObject trap;
	public GameObject trap1;
	public GameObject trap2;
	public GameObject gameOver;


	//-----------------------------
	/* Awake */
	void Awake()
	{
		Button btnBack = GameObject.Find ("Button_back").GetComponent<UnityEngine.UI.Button> ();
		btnBack.onClick.AddListener(() => returnToMainPage() );


		BtnBack.onClick.AddListener(() => returnToMainPage() );
		btnRetry.onClick.AddListener(() => Retry() );
		btnAnswer1_B.onClick.AddListener(() => selAnswer1B() );
		btnAnswer1_A.onClick.AddListener(() => selAnswer1A() );
	}

	/* Use this for initialization */
	void Start ()
	{
	}
	
	/* Update is called once per frame */
	void Update ()
	{
		if (!readyQuestion)
		{
			// While the reached waypoint lags behind the target, the role moves toward the target
			// at moveSpeed units per second. MoveTowards lands exactly on the target in the final
			// step, so the equality test ends the leg.
			if (currentWayPoint < targetWayPoint)
			{
				Vector3 _target = new Vector3(listWayPoints[targetWayPoint].x, listWayPoints[targetWayPoint].y, 0);
				role.transform.position = Vector3.MoveTowards(
					role.transform.position, _target, Time.deltaTime * moveSpeed);

				if (_target == role.transform.position)
				{
					currentWayPoint = targetWayPoint;
					NextWayPoint();
				}
			}
			else
			{
				// At a waypoint with waitForAnswer set, the role stands still until an answer
				// clears the flag.
				if (waitForAnswer)
				{
					return;
				}
				else if (!waitForAnswer)
				{
					Vector3 _target = trap.transform.position;
					// After a wrong answer, the role walks to a point 30 units above the trap, and
					// the game ends on arrival.
					_target.y = _target.y + 30;
					role.transform.position = Vector3.MoveTowards(
						role.transform.position, _target, Time.deltaTime * moveSpeed);

					if (_target == role.transform.position)
					{
						GameOver();
					}
				}
			}
		}

	}


	//-----------------------------
	/* At a waypoint: walk on to the question's waypoint, ask there, and after the last question walk on to the
	   last waypoint and stop */
	void NextWayPoint()
	{
		bool asking = currentQuestion < questions.Length;
		// With questions {2, 6}, the role walks 0, 1, 2 and asks; answer A takes it on through 3
		// to 6, where it asks again. After that it walks to the last waypoint and stops there,
		// with waitForAnswer set and no question shown.
		if (targetWayPoint < (asking ? questions[currentQuestion] : listWayPoints.Count - 1))
		{
			targetWayPoint ++;
		}
		else
		{
			waitForAnswer = true;
			if (asking)
			{
				ShowQuestion();
			}
		}
	}

	//-----------------------------
	/* Show question */
	public void ShowQuestion()
	{
		isWrongAnswer = true;

		btnAnswer1_A.gameObject.SetActive(true);
		btnAnswer1_B.gameObject.SetActive(true);
	}



	//-----------------------------
	/* Get the answer */
	public void selAnswer1A()
	{
		isWrongAnswer = false;

		btnAnswer1_A.gameObject.SetActive(false);
		btnAnswer1_B.gameObject.SetActive(false);
		waitForAnswer = false;
		// Advancing the question index before NextWayPoint lets the role step past this waypoint
		// toward the next question.
		currentQuestion++;
		NextWayPoint();
	}

	public void selAnswer1B()
	{ 
		isWrongAnswer = true; 

		btnAnswer1_A.gameObject.SetActive(false);
		btnAnswer1_B.gameObject.SetActive(false);

		trap = trap1;
		trap.SetActive (true);

		// Clearing waitForAnswer without advancing targetWayPoint sends Update into the trap
		// branch.
		waitForAnswer = false;
	}



	//-----------------------------
	/* Game interface */
	public void GameOver()
	{
		gameOver.SetActive (true);
	}



	//-----------------------------
	public void Retry()
	{
		Vector3 beginP = new Vector3 (977, 650, 0);

		role.transform.position = beginP;
		currentWayPoint = -1;
		targetWayPoint = 0;
		currentQuestion = 0;
		readyQuestion = false;
		isWrongAnswer = false;
		waitForAnswer = false;
		gameOver.SetActive (false);

		// trap is assigned only in selAnswer1B.
		trap.SetActive (false);
	}

	//-----------------------------
	/* Jump to the main page */
	public void returnToMainPage()
	{
		LoadManager.LoadLoadingScene("LoveKeyboardMainScene");
	}
}
