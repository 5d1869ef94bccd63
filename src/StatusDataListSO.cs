/*
 * Editor-created asset listing StatusData assets through the generic DataListAsset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Management/Status Data List SO")]
public class StatusDataListSO : DataListAsset<StatusData>
{

}
