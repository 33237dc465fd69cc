using UnityEngine;
using Ixviro.V1_0;
using Ixviro.V1_1;

/// <summary>
/// We are temporarily overloading the string parameter for getaway DoSwitchScene events to
/// trigger different LoadingManager screens in addition to different menus.
/// </summary>
public class TriPeaksGetAways {

    public enum GetAwayID { 
        TikiBeach = 0,
        AlohaHarbor, //1
        FlowerLagoon, //2
        CoconutGrove, //3
        TikiTorchCorner, //4 
        TurtleBeach, //5
        HibiscusHarbor, //6
        LimestoneHill, //7
        ParadisePier, //8
        VolcanoFootForest, //9
        GETAWAYCOUNT }; //10
    
    public enum NewGetAwayID{
        loc_TikiBeach = 0,
        loc_CoconutGrove, // new (placeholder) # 1
        loc_AlohaHarbor,
        loc_FlowerLagoon,
        loc_TikiTorchCorner, // new track
        loc_VolcanoFootForest, // new track
        loc_LimeStoneHill, // new track
        loc_TidePool, // new (placeholder) # 2
        loc_Lanai, // new (placeholder) # 3
        loc_TurtleBeach, // new track instead of loc_Alcatraz
        loc_CaneField, // new track instead of loc_Molokai
        loc_underwater,	// new track

		loc_island7_01, //new track
		loc_island7_02,

		loc_island8_01, //new track
		loc_island8_02,

		loc_island9_01, //new track
		loc_island9_02,

		loc_island10_01, //new track
		loc_island10_02,

		loc_island11_01, //new track
		loc_island11_02,

		loc_island12_01, //new track
		loc_island12_02,

		loc_island13_01, //new track
		loc_island13_02,

		loc_island14_01, //new track
		loc_island14_02,

		loc_island15_01, //new track
		loc_island15_02,

		loc_island16_01, //new track
		loc_island16_02,

		loc_island17_01, //new track
		loc_island17_02,

		loc_island18_01, //new track
		loc_island18_02,

		loc_island19_01, //new track
		loc_island19_02,
		loc_island19_03,
		loc_island19_04,

		loc_island20_01, //new track
		loc_island20_02,
		loc_island20_03,
		loc_island20_04
		
		//Don't forget to add to GetAwayCellTotal!
    }


    //these are the names are used to choose the dependent access dialog
    public enum TimeOfDay { day, sunset, night };
   
}
