CREATE TABLE Register (Data1 TEXT, Data2 TEXT);
CREATE TABLE Settings (UserName TEXT, SpeechVoiceName TEXT, TimeNotifyInterval TEXT, TermsAccepted INTEGER);
