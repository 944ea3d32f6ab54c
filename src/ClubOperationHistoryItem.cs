/*
 * Fills one row of a club operation history list by showing at most one of nine child layouts,
 * chosen by the record's operation_type. SetView first hides every child. It then passes the
 * fields that child needs from the ClubOperationHistoryData record to its Init and shows it. Apart
 * from code 0, the codes come in pairs that share a child layout: the lower code of a pair passes
 * true as Init's leading bool and the higher code passes false. A code outside 0 to 18 leaves the
 * row with no child visible.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each serialized field is one child layout of the row; all nine must be assigned, since SetView
/// touches every one of them before the switch.
/// </summary>
public class ClubOperationHistoryItem : EnhancedScrollerCellView
{
    [SerializeField] private CommissionHistoryItem commissionHistory;
    [SerializeField] private CommissionTournament commissionTournament;
    [SerializeField] private GameCompensation gameCompensation;
    [SerializeField] private MasterclubCommission masterclubCommission;
    [SerializeField] private SelfOperation selfOperation;
    [SerializeField] private TournamentRebuyHistoryItem tRebuyHistoryItem;
    [SerializeField] private TournamentRegistrationHistory tRegistrationHistory;
    [SerializeField] private TransferUIView transferView;
    [SerializeField] private WinningHistoryItem winningHistoryItem;

    public void SetView(ClubOperationHistoryData data)
    {
        // Every child is hidden first because scroller cell views are reused for different rows;
        // without this, the layout shown for an earlier record would stay visible next to the new
        // one.
        this.commissionHistory.gameObject.SetActive(false);
        this.commissionTournament.gameObject.SetActive(false);
        this.gameCompensation.gameObject.SetActive(false);
        this.masterclubCommission.gameObject.SetActive(false);
        this.selfOperation.gameObject.SetActive(false);
        this.tRebuyHistoryItem.gameObject.SetActive(false);
        this.tRegistrationHistory.gameObject.SetActive(false);
        this.transferView.gameObject.SetActive(false);
        this.winningHistoryItem.gameObject.SetActive(false);

        switch (data.operation_type)
        {
            case 0:
                this.transferView.Init(data.ts, data.avatar, data.amount, data.final_balance, data.initiator_id,
                    data.name, data.referal_avatar,
                    data.referal_id, data.referal_name);
                this.transferView.gameObject.SetActive(true);
                break;
            // Codes 1 and 5 share the commission layout, and the comparison gives the flag, e.g.
            // operation_type 5 calls Init(false, ...).
            case 1:
            case 5:
                this.commissionHistory.Init(data.operation_type == 1, data.ts, data.game_type, data.game_id,
                    data.referal_name, data.referal_id, data.referal_avatar, data.amount,
                    data.final_balance);
                this.commissionHistory.gameObject.SetActive(true);
                break;
            case 2:
            case 6:
                this.commissionTournament.Init(data.operation_type == 2, data.ts, data.game_type, data.tournament_id,
                    data.amount, data.final_balance);
                this.commissionTournament.gameObject.SetActive(true);
                break;
            // Codes 3, 7, 4 and 8 all use masterclubCommission: the second argument is true for 3
            // and 7 and false for 4 and 8, while the first is true only for 3 and 4.
            case 3:
            case 7:
                this.masterclubCommission.Init(data.operation_type == 3, true, data.ts, data.game_type, data.subclub_id,
                    data.amount, data.final_balance, data.referal_name, data.referal_id, data.referal_avatar);
                this.masterclubCommission.gameObject.SetActive(true);
                break;
            case 4:
            case 8:
                this.masterclubCommission.Init(data.operation_type == 4, false, data.ts, data.game_type,
                    data.subclub_id,
                    data.amount, data.final_balance, data.referal_name, data.referal_id, data.referal_avatar);
                this.masterclubCommission.gameObject.SetActive(true);
                break;
            case 9:
            case 10:
                this.winningHistoryItem.Init(data.operation_type == 9, data.ts, data.game_type, data.game_id, data.amount,
                    data.final_balance);
                this.winningHistoryItem.gameObject.SetActive(true);
                break;
            case 11:
            case 12:
                this.gameCompensation.Init(data.operation_type == 11, data.ts, data.game_type, data.game_id, data.amount,
                    data.final_balance);
                this.gameCompensation.gameObject.SetActive(true);
                break;
            case 13:
            case 14:
                this.selfOperation.Init(data.operation_type == 13, data.ts, data.amount, data.final_balance);
                this.selfOperation.gameObject.SetActive(true);
                break;
            case 15:
            case 16:
                this.tRegistrationHistory.Init(data.operation_type == 15, data.ts, data.game_type, data.tournament_id,
                    data.amount, data.final_balance);
                this.tRegistrationHistory.gameObject.SetActive(true);
                break;
            // The rebuy layout is the only one that receives ticket_number.
            case 17:
            case 18:
                this.tRebuyHistoryItem.Init(data.operation_type == 17, data.ts, data.game_type, data.tournament_id,
                    data.amount, data.final_balance, data.ticket_number);
                this.tRebuyHistoryItem.gameObject.SetActive(true);
                break;
        }
    }
}
