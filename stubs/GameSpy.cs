// Stand-in for the game's network client GameSpy and the registration and key server behind it.
// That server is a licence server and here it always refuses: a UID or KMF key request is answered
// serverMsg|..., a registration (a request starting "register|") regError|... No key is ever sent.
using System.Collections.Generic;

public class GameSpy {
	public static GameSpy net = new GameSpy();

	private List<string> replies = new List<string>();

	public void send(string request) {
		if (request.StartsWith("register|")) {
			replies.Add("regError|1");
		} else {
			replies.Add("serverMsg|the key server refused the request");
		}
	}

	// Index of a waiting reply, else -1
	public int hasData() { return (replies.Count > 0) ? 0 : -1; }

	// That reply, removed; "" for -1
	public string getData(int idx) {
		if (idx < 0) { return ""; }
		string reply = replies[idx];
		replies.RemoveAt(idx);
		return reply;
	}
}
