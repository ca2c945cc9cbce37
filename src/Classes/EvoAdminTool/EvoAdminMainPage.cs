/*
 * Hub page that, on Awake, caches its own GameObject and initializes the player and game pages.
 * Its click handlers hide itself and show one of those pages.
 */
using UnityEngine;
using UnityEngine.UI;

public class EvoAdminMainPage : MonoBehaviour
{
	public EvoAdminPlayerPage PlayerPage;
	public EvoAdminGamePage GamePage;

	private GameObject _gameObject;

	/// <summary>
	/// Initializing the other pages here gives them their cached GameObject before their EnablePage
	/// or DisablePage can be called.
	/// </summary>
	private void Awake()
	{
		_gameObject = gameObject;

		InitializePage ();
		PlayerPage.InitializePage ();
		GamePage.InitializePage ();
	}

	public void InitializePage()
	{
		_gameObject = gameObject;
	}

	public void EnablePage()
	{
		_gameObject.SetActive (true);
	}

	public void DisablePage()
	{
		_gameObject.SetActive (false);
	}

	public void OnPlayerPageClick()
	{
		DisablePage ();
		PlayerPage.EnablePage ();
	}

	public void OnGamePageClick()
	{
		DisablePage ();
		GamePage.EnablePage ();
	}
}
