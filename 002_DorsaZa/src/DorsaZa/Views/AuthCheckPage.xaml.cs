/*
 * Handles a scanned authorization link from start to finish. The constructor stores the link and
 * starts CheckUrl, which makes sure user details are loaded, fetches the request's details into
 * CurrentAuthObject and then runs UpdateScreen on the main thread. UpdateScreen fills in the app
 * name and image. It then does one of three things: sends a login approval straight away, lets
 * IsMissingInfo replace the screen with a message when the user's decrypted emails or phones don't
 * fit the request, or lays out the request with Accept and Deny buttons. Those buttons call
 * SendAuthorization, which posts the decision with the same link and mobile flag, pushes a success
 * page and may open a returned redirect link in the external browser. Error paths go back to the
 * root page or to pages for adding or changing a phone or email, storing the link in
 * ApiTemp.AuthUrl first.
 */
using System;
using System.Threading.Tasks;
using WelraTix.DorsaZa.Base;
using WelraTix.DorsaZa.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelraTix.DorsaZa.Views
{
    public partial class AuthCheckPage : ContentPage
    {

        /// <summary>
        /// Request details returned by CallGetLoginDetails. They are set only after CheckUrl
        /// succeeds, and every display and button method reads them without a null check, so none
        /// of those methods may run before that point.
        /// </summary>
        AuthorizationObject CurrentAuthObject;
        /// <summary>
        /// Set to true when CheckUrl or SendAuthorization starts.
        /// </summary>
        bool IsLoading;
        /// <summary>
        /// Passed unchanged into both server requests and into SuccessPage, so the server and the
        /// success page see the same mode this page was opened with.
        /// </summary>
        bool IsMobile = false;

        /// <summary>
        /// The scanned link. SendAuthorization sends it again with the decision, and the add and
        /// change buttons store it in ApiTemp.AuthUrl before leaving this page.
        /// </summary>
        string CurrentUrl;

        /// <summary>
        /// Constructors can't await, so CheckUrl is started and left running; the constructor
        /// returns before any server call finishes, and UpdateScreen later swaps LoadingScreen for
        /// MainStack.
        /// </summary>
        public AuthCheckPage(string url, bool isMobile = false){
            InitializeComponent();
            CurrentUrl = url;
            IsMobile = isMobile;
            CheckUrl(url);
        }

        /// <summary>
        /// With no usable user info, it requests user details and calls itself again one second
        /// later on the main thread. Otherwise it requests the link's details, stores them in
        /// CurrentAuthObject and calls UpdateScreen on the main thread. A failed details request
        /// pops this page and shows the error text from the exception.
        /// </summary>
        async void CheckUrl(string url)
        {


            if (!IsLoading)
            {
                IsLoading = true;
            }

            // When devices is null, devices?.Count gives null, which does not equal 0. A user with
            // a null devices list therefore skips the refresh and goes straight to the details
            // request.
            var userState = ApiState.CurrentAuthUserInfo;

            // if user is not set yet
            if (userState == null || userState.devices?.Count == 0)
            {
                // After this call, the delayed retry below reads ApiState.CurrentAuthUserInfo
                // again and repeats the same null and empty-devices test.
                await ApiCaller.Instance.CallGetUserDetails();
                
                // Each pass waits one second and then runs CheckUrl again on the main thread with
                // the same url, so the loop keeps going while the user info stays null or has zero
                // devices.
                await Task.Delay(1000).ContinueWith((x) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CheckUrl(url);
                    });
                });

                // Ends this pass; the delayed call carries the work on.
                return;
            }

            // denyAuthorize is false because this request only reads the details. The user's
            // actual decision is sent later by SendAuthorization, which builds the same object
            // from CurrentUrl and IsMobile.
            RequestAuthObject authRequest = new RequestAuthObject
            {
                url = url,
                isMobile = IsMobile,
                denyAuthorize = false,
            };
            
            try
            {
                // Any exception here, whether from the network or the server, is treated as a bad
                // code and handled in the catch below.
                CurrentAuthObject = await ApiCaller.Instance.CallGetLoginDetails(authRequest);
            }
            catch (Exception err)
            {
                // something went wrong with the QR Code, abort
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Pops this page before the error is shown, so the user lands back on the page
                    // that opened it with the error on top.
                    await Navigation.PopAsync();
                    DorsaZaUtils.ShowError("Something went wrong", "\nError scanning QR code.\nCheck if it's obscured and try again.\n\nReceived error: \n\n" + err.Message);
                });

                return;
            } 

            // Control changes are queued on the main thread, the same way the retry path queues
            // CheckUrl.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UpdateScreen();
            });

        }

        /// <summary>
        /// Fills the page from CurrentAuthObject and picks a path. A login that needs no
        /// verification is approved at once through SendAuthorization. A login needing verification
        /// shows the accept question. Other types go through IsMissingInfo first, and only if
        /// nothing is missing is the request laid out with Accept and Deny. Any exception in these
        /// steps, such as an image link that Uri can't parse, is shown with ShowError instead of
        /// leaving the page.
        /// </summary>
        async void UpdateScreen()
        {

            try
            {
                // in case its not hidden already
                edtConfirmationEmail.IsVisible = false;

                // set ui
                companyName.Text = CurrentAuthObject.application;
                // The TimeSpan(5, 0, 0, 0) constructor reads as days, hours, minutes, seconds, so
                // the downloaded image is cached for five days.
                imgUrl.Source = new UriImageSource
                {
                        Uri = new Uri(CurrentAuthObject.imgUrl),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5, 0, 0, 0),
                };

                // find if its login not the auth type
                bool isLogin = CurrentAuthObject.type == AuthTypes.login;
                // The types handled on this page are login, authorization and twoFactor. A
                // twoFactor request is neither flag here, so it takes the shorter approval layout
                // below once IsMissingInfo passes it.
                bool isAuthorization = CurrentAuthObject.type == AuthTypes.authorization;
                // Stays at DateTime's default value when the request carries no creation time, and
                // that default is what the Created at line then shows.
                var contractIssuedAt = new DateTime() ;

                if (isLogin)
                {
                    // it's a login auth obj

                    Title = "Login Authorization";
                    // When verification is not required, the approval is sent without asking, and
                    // the buttons frame is hidden so the user never presses Accept.
                    if (ApiSettings.RequireLoginVerification)
                    {
                        // and app requires auth
                        message.Text = "Would like to log you in.\n\nDo you accept?";
                    }
                    else
                    {
                        // and app doesn't require auth
                        Title = "Login Authorization";
                        buttonsFrame.IsVisible = false;
                        // Awaited, so the return runs only after the server reply is handled.
                        // LoadingScreen is not hidden on this path; SendAuthorization itself moves
                        // on to the success page or the root page.
                        await SendAuthorization();
                        return;
                    }

                    // For a login, Deny just pops this page and Accept sends the approval.
                    UpdateButtons();

                }
                
                // show screen
                LoadingScreen.IsVisible = false;
                MainStack.IsVisible = true;
                buttonsFrame.IsVisible = true;
                // IsMissingInfo runs first even for logins: it decrypts the user's emails and
                // phones, returns false for them, and the isLogin test then ends the method. For
                // other types, a true result means IsMissingInfo has already replaced the message
                // and buttons, so nothing below may overwrite them.
                if(await IsMissingInfo() || isLogin)
                {
                    // phone or email is missing, do not bother to set following info
                    return;
                }


                // it's authorization
                // convert unix time to human readable
                if (CurrentAuthObject.creationMiliUnixTime != null)
                {
                    // Unix epoch, built with an unspecified DateTime kind.
                    System.DateTime dateTime = new System.DateTime(1970, 1, 1);
                    // Adds the creation time in milliseconds since the epoch, so a value of
                    // 86,400,000 gives one day after it. The result is shown as UTC clock time
                    // with no conversion to local time. Going through ToString lets a number or a
                    // numeric string parse; anything else throws and reaches the catch below.
                    contractIssuedAt = dateTime.AddMilliseconds(double.Parse(CurrentAuthObject.creationMiliUnixTime.ToString()));
                }

                // authorization request

                /*  if doens't have any missing info, it means we are ready to show regular callback message. */
                var formattedString = new FormattedString();
                // A full authorization shows the contract id, creation time and question at size
                // 16. The other branch, reached only by twoFactor, shows just the question at size
                // 18.
                if (isAuthorization)
                {
                    formattedString.Spans.Add(new Span { Text = "Contract ID: ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
                    formattedString.Spans.Add(new Span { Text = $"{CurrentAuthObject.authID}", FontAttributes = FontAttributes.None, FontSize = 16 });

                    formattedString.Spans.Add(new Span { Text = "\nCreated at: ", FontAttributes = FontAttributes.Bold, FontSize = 16, LineHeight = 2.5 });
                    // Formatted with the device's current culture, so the date order differs
                    // between regions.
                    formattedString.Spans.Add(new Span { Text = $"{contractIssuedAt}", FontAttributes = FontAttributes.None, FontSize = 16 });

                    formattedString.Spans.Add(new Span { Text = "\n\nApproval Request ", FontAttributes = FontAttributes.Bold, FontSize = 16});
                    formattedString.Spans.Add(new Span { Text = "\n\n"+CurrentAuthObject.question, FontAttributes = FontAttributes.None, FontSize = 16 });
                    message.FormattedText = formattedString;
                    message.HorizontalTextAlignment = TextAlignment.Start;

                } else if(!isLogin){
                    // Only twoFactor requests reach here, because logins returned at the
                    // IsMissingInfo check.
                    formattedString.Spans.Add(new Span { Text = "Approval Request ", FontAttributes = FontAttributes.Bold, FontSize = 18});
                    formattedString.Spans.Add(new Span { Text = "\n\n"+CurrentAuthObject.question, FontAttributes = FontAttributes.None, FontSize = 18 });

                    message.FormattedText = formattedString;
                    message.HorizontalTextAlignment = TextAlignment.Start;
                    
                }

                    

                Title = "Authorization";
                // Wires the buttons only after the message is set. On this path Deny sends a
                // denial for an authorization and pops the page for twoFactor.
                UpdateButtons();

            }
            catch (System.Exception err)
            {
                // Shows the exception message while leaving the page as it is.
                DorsaZaUtils.ShowError("Whoops", err.Message);
            }
        }

        /// <summary>
        /// Decides whether the user is able to answer this request. An authorization is blocked if
        /// it was already fulfilled or denied, or if none of the request's emails, or none of its
        /// phones, match the user's. A twoFactor request is checked against its single email, or
        /// against its phone when there is no email. On a block it draws the matching screen and
        /// returns true; logins and passing requests return false. Decryption runs before the type
        /// test, so logins decrypt every contact too.
        /// </summary>
        private async Task<bool> IsMissingInfo()
        {

            var userState = ApiState.CurrentAuthUserInfo;
            
            // grab user emails
            var userEmails = new System.Collections.Generic.List<string>(); ;
            // CheckUrl only gets this far with a non-null user state. Each contact is decrypted in
            // turn with an await, so time grows with the number of emails and phones.
            foreach (var email in userState.emails) {
                var e = await email.getDecryptedEmail();
                userEmails.Add(e);
            }
                        
            // grab user phones
            var userPhones = new System.Collections.Generic.List<string>(); ;
            foreach (var phone in userState.phones) {
                var e = await phone.getDecryptedPhone();
                userPhones.Add(e);
            }

            // find if we need to show error for:
            var showErrorEmail = false;
            var showErrorPhone = false;
            // At most one of the error screens below is shown, chosen in the order authorized,
            // then authorization mismatch, then phone, then email.
            var showErrorAuthorized = false;

            // regular type of auth
            var isAuthorization = CurrentAuthObject.type == AuthTypes.authorization;
            var isTwoFactor = CurrentAuthObject.type == AuthTypes.twoFactor;

            // Logins return here, so the checks and screens below see only authorization and
            // twoFactor.
            if(!isAuthorization && !isTwoFactor)
            {
                // stop here, missing fields is allowed for login
                return false;
            }

            // is authorization type
            if (isAuthorization)
            {

                // miss info if auth object has a phone or email associated, and user doesn't

                if (CurrentAuthObject.state == AuthStates.fullfilled || CurrentAuthObject.state == AuthStates.denied)
                {
                    // An already answered request blocks the user whatever their contacts are, and
                    // the email and phone checks below are skipped.
                    showErrorAuthorized = true;
                }
                else
                {

                    // check email
                    if (CurrentAuthObject.emails != null 
                        && CurrentAuthObject.emails.Count > 0)
                    {
                        // count how many emails found
                        int countMatchesEmailCreds = 0;
                        // One match is enough. For example, if the request lists two emails and
                        // the user holds one of them, the count is 1 and there is no error. If the
                        // user has no emails, the loop breaks at once with a count of 0, which
                        // sets the error.
                        foreach (string e in CurrentAuthObject.emails)
                        {
                            // check there are user emails
                            if (userEmails.Count == 0)
                            {
                                // exit early is there are no user emails
                                break;
                            }

                            // count matches
                            if (userEmails.Contains(e))
                            {
                                countMatchesEmailCreds++;
                            }
                        }
                        // display error
                        if(countMatchesEmailCreds == 0)
                        {
                            // An empty or null request email list never sets this, so requests
                            // without emails don't require one.
                            showErrorEmail = true;
                        }
                    }

                    // check phone
                    if (CurrentAuthObject.phones != null 
                        && CurrentAuthObject.phones.Count > 0)
                    {

                        // count how many phones found
                        int countMatchesPhoneCreds = 0;
                        // Same rule as for emails. The two checks are independent, so a request
                        // listing both emails and phones needs at least one match in each list.
                        foreach (string phone in CurrentAuthObject.phones)
                        {

                            // check there are user phones
                            if (userPhones.Count == 0)
                            {
                                // exit early is there are no user phones
                                break;
                            }

                            // count matches
                            if (userPhones.Contains(phone))
                            {
                                countMatchesPhoneCreds++;
                            }
                        }

                        // display error
                        if(countMatchesPhoneCreds == 0)
                        {
                            // Any phone mismatch on an authorization leads to
                            // ShowAuthorizationInvalidEmailOrPhone, not ShowInvalidPhone.
                            showErrorPhone = true;
                        }
                    }
                }
            } 
            
            // two factor login
            else if(isTwoFactor
                && !string.IsNullOrEmpty(CurrentAuthObject.email))
            {
                // check if user email matches
                if(userEmails.Count == 0 || !userEmails.Contains(CurrentAuthObject.email))
                {
                    // Exact string match against the decrypted values, so a difference in letter
                    // case counts as a mismatch.
                    showErrorEmail = true;
                }
            }
            // phone
            else if(isTwoFactor
                && !string.IsNullOrEmpty(CurrentAuthObject.phone))
            {
                // check if user phone matches
                if(userPhones.Count == 0 || !userPhones.Contains(CurrentAuthObject.phone))
                {
                    // The phone is checked only when the request's email is empty; a twoFactor
                    // request with both an email and a phone is judged on the email alone.
                    showErrorPhone = true;
                }
            }
            

            if (isTwoFactor || isAuthorization)
            {
                Title = "Authorization";
            }
            else
            {
                Title = "Login Authorization";
            }

            // if we are authorizing and we don't need to show
            if (isAuthorization && !showErrorAuthorized && !showErrorPhone && !showErrorEmail)
            {
                // A clean authorization returns false, and UpdateScreen goes on to show the
                // request.
                return false;
            }

            // request was already fulfilled or denied
            if (isAuthorization && showErrorAuthorized)
            {
                // Already fulfilled or denied: shows the final state with a single OK button.
                ShowAuthorizationInvalid();
                return true;
            }

            // authorization is missing a phone or email
            else if (isAuthorization)
            {
                // Any email or phone mismatch on an authorization ends here; the user's phone
                // count decides which buttons are offered.
                ShowAuthorizationInvalidEmailOrPhone(userPhones);
                return true;
            }

            // show phone inavlid error
            else if (showErrorPhone)
            {
                // Only twoFactor requests get this far, because every authorization case returned
                // above.
                ShowInvalidPhone(userPhones);
                return true;
            }

            // show email invalid error
            else if (showErrorEmail)
            {
                // A twoFactor email mismatch opens a screen where the email can be registered in
                // place.
                ShowInvalidEmail();
                return true;
            }

            else
            {
                // just in case
                return false;
            }


        }

        /// <summary>
        /// Shows that the request was already answered, with its state, contract id, creation time
        /// and question. UpdateScreen returns before UpdateButtons on this path, so the handler
        /// below is the only one Accept gets and Deny stays hidden.
        /// </summary>
        void ShowAuthorizationInvalid()
        {

            var contractIssuedAt = new DateTime();

            // convert unix time to human readable
            if (CurrentAuthObject.creationMiliUnixTime != null)
            {
                System.DateTime dateTime = new System.DateTime(1970, 1, 1);
                // Same millisecond-to-DateTime conversion as in UpdateScreen, with the same
                // default when the time is missing.
                contractIssuedAt = dateTime.AddMilliseconds(double.Parse(CurrentAuthObject.creationMiliUnixTime.ToString()));
            }


            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = "You ", FontAttributes = FontAttributes.None, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "can not authorize ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "this request.\n", FontAttributes = FontAttributes.None, FontSize = 16 });

            // Only fulfilled or denied requests reach this method, so any state other than
            // fullfilled reads as DENIED.
            string invitationStatus = CurrentAuthObject.state == AuthStates.fullfilled ? "This request was already FULFILLED." : "This request was already DENIED.";
            formattedString.Spans.Add(new Span { Text = $"{invitationStatus}", FontAttributes = FontAttributes.Bold, FontSize = 16 });

            formattedString.Spans.Add(new Span { Text = "\n\nContract ID: ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = $"{CurrentAuthObject.authID}", FontAttributes = FontAttributes.None, FontSize = 16 });

            formattedString.Spans.Add(new Span { Text = "\nCreated at: ", FontAttributes = FontAttributes.Bold, FontSize = 16, LineHeight = 2.5 });
            formattedString.Spans.Add(new Span { Text = $"{contractIssuedAt}", FontAttributes = FontAttributes.None, FontSize = 16 });

            formattedString.Spans.Add(new Span { Text = "\n\nApproval Request ", FontAttributes = FontAttributes.Bold, FontSize = 16});
            formattedString.Spans.Add(new Span { Text = "\n\n" + CurrentAuthObject.question, FontAttributes = FontAttributes.None, FontSize = 16 });

            message.FormattedText = formattedString;
            message.HorizontalTextAlignment = TextAlignment.Start;

            // hide deny button
            denyButton.IsVisible = false;

            // make accept button the full width
            acceptButton.Text = "OK, Understood";
            acceptButton.Margin = new Thickness(30, 15, 30, 15);
            // Fills the screen width minus the 30-unit margins on each side; a 400-wide screen
            // gives 340.
            acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth - 60;
            acceptButton.HeightRequest = 50;
            acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
            acceptButton.Clicked += async (sender, e) =>
            {
                // go back to root
                await Shell.Current.Navigation.PopToRootAsync();
            };

        }

        /// <summary>
        /// Handles an authorization whose emails or phones don't match the user's. With no phone on
        /// record, both buttons become add actions, one for a phone and one for an email. With a
        /// phone on record, Deny becomes Cancel and Accept adds an email, since a second phone
        /// can't be added.
        /// </summary>
        void ShowAuthorizationInvalidEmailOrPhone(System.Collections.Generic.List<string> userPhones)
        {

            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = "You ", FontAttributes = FontAttributes.None, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "can not authorize ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "this request.\n", FontAttributes = FontAttributes.None, FontSize = 16 });



            {
                string authRequirement = "No authorized phone # or email was found in this device.";
                formattedString.Spans.Add(new Span { Text = $"{authRequirement}", FontAttributes = FontAttributes.Bold, FontSize = 16 });
                // The hint shown depends on the same phone count that picks the buttons below.
                formattedString.Spans.Add(new Span { Text = userPhones.Count == 0 ? "\n\nYou can add a phone # or email now" : "\n\nYou can add a new email now.\n\nAs you can only have one phone #, in order to change it, you need to delete your current one first.", FontAttributes = FontAttributes.None, FontSize = 16 });
            }

            message.FormattedText = formattedString;
            message.HorizontalTextAlignment = TextAlignment.Start;

            // A phone count of zero turns the red Deny button into a green Add Phone # button.
            if (userPhones.Count == 0)
            {

                // no user phones, init add phone
                // modify buttons
                {
                    denyButton.Text = $"Add Phone #";
                    denyButton.Margin = new Thickness(30, 15, 30, 15);
                    // Each button takes a third of the screen width; on a 360-wide screen that is
                    // 120.
                    denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    denyButton.HeightRequest = 50;
                    denyButton.BackgroundColor = CircleColors.PrimaryGreen;
                    // The page is left open under the add page, so the user can come back to it.
                    denyButton.Clicked += async (sender, e) =>
                    {

                        // set auth url for redirection after user adds phone
                        ApiTemp.AuthUrl = CurrentUrl;

                        // go to add phone page
                        await Shell.Current.Navigation.PushAsync(new PhoneAdd());
                    };
                }

                {
                    acceptButton.Text = $"Add Email";
                    acceptButton.Margin = new Thickness(30, 15, 30, 15);
                    acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    acceptButton.HeightRequest = 50;
                    acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
                    // Stores the link before going to EmailAdd, the same as the phone button.
                    acceptButton.Clicked += async (sender, e) =>
                    {

                        // set auth url for redirection after user adds email
                        ApiTemp.AuthUrl = CurrentUrl;

                        // go to add email page
                        await Shell.Current.Navigation.PushAsync(new EmailAdd());
                    };
                }

            }
            else
            {

                // user already has a phone, offer cancel or add email
                // modify buttons
                {
                    denyButton.Text = $"Cancel";
                    denyButton.Margin = new Thickness(30, 15, 30, 15);
                    denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    denyButton.HeightRequest = 50;
                    denyButton.BackgroundColor = CircleColors.DenyRed;
                    // Cancel drops every page above the root, including this one.
                    denyButton.Clicked += async (sender, e) =>
                    {
                        // go back to root
                        await Shell.Current.Navigation.PopToRootAsync();
                    };
                }

                {
                    acceptButton.Text = $"Add Email";
                    acceptButton.Margin = new Thickness(30, 15, 30, 15);
                    acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    acceptButton.HeightRequest = 50;
                    acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
                    acceptButton.Clicked += async (sender, e) =>
                    {

                        // set auth url for redirection after user adds email
                        ApiTemp.AuthUrl = CurrentUrl;

                        // go to add email page
                        await Shell.Current.Navigation.PushAsync(new EmailAdd());
                    };
                }

            }

        }

        /// <summary>
        /// Handles a twoFactor request whose phone is not among the user's. It shows a masked phone
        /// and offers either adding a phone, when the user has none, or opening the current phone,
        /// since only one phone is allowed.
        /// </summary>
        void ShowInvalidPhone(System.Collections.Generic.List<string> userPhones)
        {


            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = "You ", FontAttributes = FontAttributes.None, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "can not authorize ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "this request.\n", FontAttributes = FontAttributes.None, FontSize = 16 });

            string signInValue = CurrentAuthObject.phone;
            // Keeps only the last four characters after seven asterisks; a value ending in 4321
            // shows as *******4321. A phone shorter than four characters makes Substring throw,
            // and the exception travels up through IsMissingInfo to UpdateScreen's error dialog.
            string insensitivePhone = "*******" + signInValue.Substring(signInValue.Length - 4, 4);
            string authRequirement = $"No authorized phone # ({insensitivePhone}) was found in this device.";
            formattedString.Spans.Add(new Span { Text = $"{authRequirement}", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            // The hint shown depends on the same phone count that picks the buttons below.
            formattedString.Spans.Add(new Span { Text = userPhones.Count == 0 ? "\n\nYou can add a phone # now" : "\n\nAs you can only have one phone #, in order to change it, you need to delete your current one first.", FontAttributes = FontAttributes.None, FontSize = 16 });


            message.FormattedText = formattedString;
            message.HorizontalTextAlignment = TextAlignment.Start;

            // With no phone, Accept adds one; with a phone, Accept opens MyPhone to manage it.
            if (userPhones.Count == 0)
            {

                // no user phones, init add phone
                // modify buttons
                {
                    denyButton.Text = $"Cancel";
                    denyButton.Margin = new Thickness(30, 15, 30, 15);
                    denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    denyButton.HeightRequest = 50;
                    denyButton.BackgroundColor = CircleColors.DenyRed;
                    denyButton.Clicked += async (sender, e) =>
                    {
                        // go back to root
                        await Shell.Current.Navigation.PopToRootAsync();
                    };
                }

                {
                    acceptButton.Text = $"Add Phone #";
                    acceptButton.Margin = new Thickness(30, 15, 30, 15);
                    acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    acceptButton.HeightRequest = 50;
                    acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
                    acceptButton.Clicked += async (sender, e) =>
                    {

                        // set auth url for redirection after user adds phone
                        ApiTemp.AuthUrl = CurrentUrl;

                        // go to add phone page
                        await Shell.Current.Navigation.PushAsync(new PhoneAdd());
                    };
                }

            }
            else
            {

                // user already has a phone, offer to manage it
                // modify buttons
                {
                    denyButton.Text = $"Cancel";
                    denyButton.Margin = new Thickness(30, 15, 30, 15);
                    denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    denyButton.HeightRequest = 50;
                    denyButton.BackgroundColor = CircleColors.DenyRed;
                    denyButton.Clicked += async (sender, e) =>
                    {
                        // go back to root
                        await Shell.Current.Navigation.PopToRootAsync();
                    };
                }

                {
                    // Goes to the current phone's page instead of an add page, since changing the
                    // number means deleting the old one first.
                    acceptButton.Text = $"My phone #";
                    acceptButton.Margin = new Thickness(30, 15, 30, 15);
                    acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                    acceptButton.HeightRequest = 50;
                    acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
                    acceptButton.Clicked += async (sender, e) =>
                    {

                        // set auth url for redirection after user changes phone
                        ApiTemp.AuthUrl = CurrentUrl;

                        // go to my phone page
                        await Shell.Current.Navigation.PushAsync(new MyPhone());
                    };
                }

            }

        }

        /// <summary>
        /// Handles a twoFactor request whose email is not among the user's. It shows the request's
        /// email masked and reveals edtConfirmationEmail so the user can type and register the
        /// address here; Register Email sends a confirmation and moves on to VerifyAddEmail.
        /// </summary>
        void ShowInvalidEmail()
        {

            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = "You ", FontAttributes = FontAttributes.None, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "can not authorize ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "this request.\n\n", FontAttributes = FontAttributes.None, FontSize = 16 });

            string signInValue = CurrentAuthObject.email;
            // Masks the address as the first character of the part before @, then ***@, then the
            // first two characters of the domain, then ***. A local part starting with j and a
            // domain starting with si gives j***@si***. A value with no @ or a domain shorter than
            // two characters throws, and the exception reaches UpdateScreen's catch.
            string[] emailData = signInValue.Split("@");
            var emailDomain = emailData[1];
            string insensitiveEmail = (emailData[0]).Substring(0,1) +"***@"+ emailDomain.Substring(0, 2) + "***";
            string authRequirement = $"The email ({insensitiveEmail}) is not registered in this device.";
            formattedString.Spans.Add(new Span { Text = $"{authRequirement}", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            formattedString.Spans.Add(new Span { Text = "\n\nIf you own this email, you can register it now\n", FontAttributes = FontAttributes.None, FontSize = 16 });

            // UpdateScreen hides this field again each time it runs.
            edtConfirmationEmail.IsVisible = true;
            message.FormattedText = formattedString;
            message.HorizontalTextAlignment = TextAlignment.Start;

            // modify buttons
            {
                denyButton.Text = $"Cancel";
                denyButton.Margin = new Thickness(30, 15, 30, 15);
                denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
                denyButton.HeightRequest = 50;
                denyButton.BackgroundColor = CircleColors.DenyRed;
                denyButton.Clicked += async (sender, e) =>
                {
                    // go back to root
                    await Shell.Current.Navigation.PopToRootAsync();
                };
            }

            {
                acceptButton.Text = $"Register Email";
                acceptButton.Margin = new Thickness(30, 15, 30, 15);
                // Twenty units wider than the other buttons so the longer label fits.
                acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3 + 20;
                acceptButton.HeightRequest = 50;
                acceptButton.BackgroundColor = CircleColors.PrimaryGreen;
                // The link is stored before the empty-field check, so it is set even when nothing
                // is sent.
                acceptButton.Clicked += async (sender, e) =>
                {

                    // set auth url for redirection after user adds email
                    ApiTemp.AuthUrl = CurrentUrl;

                    // avoid null converting issues
                    if (string.IsNullOrEmpty(edtConfirmationEmail.Text))
                    {
                        return;
                    }


                    // add email
                    try
                    {

                        // Disables both buttons while the request is out, so the email is not sent
                        // twice; every failure path turns them back on. The server receives the
                        // email in lower case, while VerifyAddEmail receives the text as typed.
                        EnableButtons(false);
                        var response = await ApiCaller.Instance.CallSendConfirmationEmail(edtConfirmationEmail.Text.ToLower());
                        if (response != null)
                        {
                            Title = "";
                            
                            await Shell.Current.Navigation.PushAsync(new VerifyAddEmail(response, edtConfirmationEmail.Text));
                        }
                        else
                        {
                            // EnableButtons(true) gives Accept the AcceptGreen colour rather than
                            // the PrimaryGreen it had on this screen.
                            EnableButtons(true);
                            // show error
                            await DisplayAlert("OOps", "Something went wrong. Please double check your email and try again.", "OK");
                        }

                    }
                    catch (Exception ex)
                    {
                        EnableButtons(true);
                        await DisplayAlert("OOps", "Something went wrong. " + ex.Message, "OK");
                    }


                };
            }
        }

        /// <summary>
        /// Posts the decision for CurrentUrl. An exception goes back to the root page with an
        /// error, and a null reply is logged before going back to the root page. Otherwise it waits
        /// 500 ms and queues the success page. Then, for an approved request with a redirect link,
        /// it waits another 1000 ms before opening that link, about 1.5 s after the reply.
        /// </summary>
        async Task SendAuthorization(bool denyAuthorize = false)
        {

            // mark as loading
            if (!IsLoading)
            {
                IsLoading = true;
            }

            // create data packet object
            RequestAuthObject authRequest = new RequestAuthObject
            {
                url = CurrentUrl,
                isMobile = IsMobile,
                denyAuthorize = denyAuthorize
            };

            ResponseAuthObject responseAuthObject = null;
            try
            {
                // Uses the same url and mobile flag as the details request in CheckUrl, with the
                // deny flag taken from the button pressed.
                responseAuthObject = await ApiCaller.Instance.CallAuthorizeUserLogin(authRequest);
            }
            catch (Exception err)
            {
                // Returns to the root page before showing the error, so the error is not left over
                // this page.
                await Shell.Current.Navigation.PopToRootAsync();
                DorsaZaUtils.ShowError("Whoops", err.Message);
                return;
            }

            // A null reply counts as a failure; the user is returned to the root page with only a
            // log entry and no dialog.
            if (responseAuthObject == null)
            {
                EnableButtons(true);
                DorsaZaUtils.log.Error("SendAuthorizationWe could not process the request. Please try again");
                await Shell.Current.Navigation.PopToRootAsync();
                return;
            }
            else
            {
                // The awaited task finishes once the work is queued on the main thread, not once
                // ShowSuccess has pushed its page.
                await Task.Delay(500).ContinueWith((x) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        EnableButtons(true);
                        ShowSuccess(responseAuthObject);
                    });
                });

                //show response
                    bool authorized = responseAuthObject.authorized;

                // mobile: like one user wants to log in desktop, with the other user phone or ipads
                if (authorized && responseAuthObject.mobileRedirUrl != null)
                {
                    // give it a couple of seconds so all show messages are displayed
                    _ = Task.Delay(1000).ContinueWith((x) =>
                    {
                        // Not awaited, so SendAuthorization returns while this timer is still
                        // running.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // External mode hands the link to the system browser instead of
                                // opening it inside the app; any exception becomes a generic
                                // message.
                                await Browser.OpenAsync(responseAuthObject.mobileRedirUrl, BrowserLaunchMode.External);
                            }
                            catch (System.Exception)
                            {
                                // An unexpected error occured. No browser may be installed on the device.
                                DorsaZaUtils.ShowError("Whoops", "Something strange happened when I tried to launch the URL");
                            }
                        });
                    });
                }

                return;
            }
            
        }

        /// <summary>
        /// Clears the title and pushes SuccessPage. It passes whether the server recorded a denial,
        /// the request type and the mobile flag, with null for the remaining arguments.
        /// </summary>
        async void ShowSuccess(ResponseAuthObject responseAuthObject)
        {

            // hide back button
            Title = "";

            // show success screen
            await Shell.Current.Navigation.PushAsync(new SuccessPage(responseAuthObject.denyAuthorization, CurrentAuthObject.type, null, null, IsMobile, null));
        }


        /// <summary>
        /// Adds the handlers and style for a normal Accept and Deny screen. Accept sends an
        /// approval. Deny sends a denial for an authorization and just pops the page for other
        /// types. Both sending handlers disable the buttons first so a second tap does nothing
        /// while the request is out.
        /// </summary>
        void UpdateButtons()
        {
            // configure buttons
            if (CurrentAuthObject.type == AuthTypes.authorization)
            {
                denyButton.Clicked += (sender, e) => {
                    EnableButtons(false);
                    // Not awaited, so the handler returns at once; SendAuthorization turns the
                    // buttons back on after a null reply or before showing success.
                    SendAuthorization(true);
                };
            }
            else
            {
                denyButton.Clicked += async (sender, e) => {
                    await Shell.Current.Navigation.PopAsync();
                };
            }
            acceptButton.Clicked += (sender, e) =>
            {
                EnableButtons(false);
                SendAuthorization();
            }; ;
            denyButton.Margin = new Thickness(30, 15, 30, 15);
            denyButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
            denyButton.HeightRequest = 50;
            denyButton.Text = "Deny";
            denyButton.BackgroundColor = CircleColors.DenyRed;
            acceptButton.Margin = new Thickness(30, 15, 30, 15);
            acceptButton.WidthRequest = DorsaZaUtils.ScreenWidth / 3;
            acceptButton.HeightRequest = 50;
            acceptButton.Text = "Accept";
            acceptButton.BackgroundColor = CircleColors.AcceptGreen;

        }

        /// <summary>
        /// Besides setting IsEnabled, it swaps the colours: enabled gives Deny red and Accept
        /// green, and disabled gives both the disabled colour.
        /// </summary>
        void EnableButtons(bool enable)
        {
            denyButton.IsEnabled = enable;
            denyButton.BackgroundColor = enable ? CircleColors.DenyRed : CircleColors.DisabledButton;
            acceptButton.IsEnabled = enable;
            acceptButton.BackgroundColor = enable ? CircleColors.AcceptGreen : CircleColors.DisabledButton;
        }
    }
}
