/// <summary>
/// One row of the players' or ships' league table: the row that MenuUI_ShipRankItem fills.
/// </summary>
public class MenuUI_LeagueRankItem : MenuUI_ShipRankItem
{
}
