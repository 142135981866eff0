/*
 * Project-wide asset of game tuning: server and title strings, economy and upgrade numbers, round
 * and respawn timings, team colours and car prefabs. It also holds the per-distance rate behind
 * the warp scale.
 */
using UnityEngine;

namespace Zalritor {
	public class GameSettings : ScriptableObject {
		public string host = "", title = "Zalritor", displayTitle = "Zalritor", phpFolder = "php";
		public string prevGameTitle = "Zalritor", prevGamePhpFolder = "php", pcVersion = "220", photonVersion = "1.0";
		public bool hasGarage, isSoccarGame, allowMoreGamesPanel, arrowPointerEnabled = true, showArrowOnlyFirstLevel, useCanvasHealthPanels;
		public Sponsor targetSponsor = Sponsor.None;
		public float calcLevelDivider = 5;
		public int costForUpgradeCoef = 100, bucksPerLevel = 100, startCash = 500, maxUpgradeLevelPerStat = 5;
		public float respawnDelay = 3, totalTimePerRound = 180, editorTimePerRound = 60;
		public Color colorTeamBlue = new Color(0.2f, 0.4f, 1f, 1f), colorTeamRed = new Color(1f, 0.25f, 0.2f, 1f);
		public float speedUpgradeInfluence = 0.05f, armorUpgradeInfluence = 0.1f, armorRechargeUpgradeInfluence = 0.5f;
		public float turboInfluence = 1, turboRechargeInfluence = 1;
		public float carMinRespawnDist = 100, soldierMinRespawnDist = 50, earnXPcoef = 1, dmgDisplayCoef = 1, dmgInfoTxtScale = 1;
		public float clientSelfDmgBlastScale = 0.5f, jetHeightLimit = 5000, warpPosToCam = 0, warpScalePerDist = 0.001f;
		public GameObject[] carPrefabs = new GameObject[0];
		public GameObject dmgTxtPrefab;
		public AudioClip startBattleSnd;

		/// <summary>
		/// Scale rises from 1 by warpScalePerDist * coef per unit of distance and is capped at
		/// maxCoef, never below 1. With 0.001, dist 500 and coef 2 it is 1 + 1 = 2. With maxCoef
		/// 1.5 it gives 1.5, and any maxCoef under 1 forces 1.
		/// </summary>
		public float getWarpedScale(float dist, float coef, float maxCoef) {
			return Mathf.Clamp(1 + dist * warpScalePerDist * coef, 1, Mathf.Max(1, maxCoef));
		}
	}
}
